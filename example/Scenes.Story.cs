// The boss floor, the CG scenes and the gallery.
using UnityEngine;

public static partial class Scenes
{
    public static void Boss() { }
    public static void CG(bool inGame) { }
    public static void Gallery() { }
}
