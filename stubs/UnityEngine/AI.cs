// Stand-in for the Unity engine: UnityEngine.AI. The whole plane is walkable; an agent walks straight
// to its destination at its speed each physics step unless stopped.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// Always succeeds and puts the hit at the source point, unlike Unity, which snaps to the
        /// nearest NavMesh point within maxDistance and returns false when there is none.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool autoBraking = true;
        public bool updateRotation = true, updateUpAxis = true;
        public bool isStopped;
        public Vector3 velocity { get; set; }
        public Vector3 destination { get; private set; }
        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public float remainingDistance => hasPath ? Vector2.Distance(transform.position, destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = new Vector3(target.x, target.y, transform.position.z);
            hasPath = true;
            return true;
        }

        internal void Step(float dt)
        {
            velocity = Vector3.zero;
            if (isStopped || !hasPath) return;
            Vector3 to = destination - transform.position;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(stoppingDistance, 1e-4f)) return;
            Vector3 move = dist <= speed * dt ? to : to / dist * speed * dt;
            transform.position += move;
            velocity = move / dt;
        }
    }
}
