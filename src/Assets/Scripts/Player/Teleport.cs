/*
 * Keeps one static name string that any script can set and read.
 */
using UnityEngine;

public static class TeleportData
{
    /// <summary>
    /// Null until assigned, and nothing here clears it again.
    /// </summary>
    public static string targetEmptyObjectName;
}
