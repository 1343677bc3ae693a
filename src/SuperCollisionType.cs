using UnityEngine;

/// <summary>
/// Marks a collider's surface kind for the collision sphere that touched it.
/// </summary>
public class SuperCollisionType : MonoBehaviour
{
}
