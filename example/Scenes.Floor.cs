// The floor Scene01.
using UnityEngine;

public static partial class Scenes
{
    public static void Scene01() { }
}
