/*
 * Holds a vision radius and team; the editor draws that radius as a wire sphere, green for team 1
 * and red otherwise.
 */
using UnityEngine;

public class VisionComponent : MonoBehaviour
{
    [Header("Обзор")]
    public float visionRadius = 20f;
    public int team = 1;

    void OnDrawGizmosSelected()
    {
        Gizmos.color = team == 1 ? Color.green : Color.red;
        Gizmos.DrawWireSphere(transform.position, visionRadius);
    }
}
