// Stand-in for the Unity engine: scene loading (UnityEngine.SceneManagement). A load happens at the end
// of the frame: the active scene's objects are destroyed, the host's builder for the name runs.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null;
        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return Engine.Loaded().Where(g => g.scene == d && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static UnityAction<Scene, LoadSceneMode> loaded;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded { add => loaded += value; remove => loaded -= value; }
        public static Scene GetActiveScene() => new Scene(Engine.active);
        public static Scene GetSceneByName(string name) =>
            name == Engine.persistent.name ? new Scene(Engine.persistent) : name == Engine.active.name ? new Scene(Engine.active) : default;
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            Engine.pendingLoads.Add(op);
            return op;
        }
    }
}
