/*
 * Returns the transform of the active object tagged Enemy that is closest to a point by
 * straight-line distance, or null when there are none.
 */
using UnityEngine;

public static class EnemyUtility
{
    public static Transform GetNearestEnemy(Vector3 position)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Transform nearest = null;
        float minDistance = Mathf.Infinity;

        foreach (GameObject enemy in enemies)
        {
            float distance = Vector3.Distance(position, enemy.transform.position);
            // The strict comparison keeps the first one found when two distances are equal.
            if (distance < minDistance)
            {
                minDistance = distance;
                nearest = enemy.transform;
            }
        }
        return nearest;
    }
}
