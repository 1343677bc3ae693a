/*
 * Describes one collision: the sphere involved, its type, the object hit, and the contact point
 * and normal.
 */
using UnityEngine;

#region Using Directives
#endregion
public struct SuperCollision
{
    #region Public & Internal Fields & Constants
    public CollisionSphere collisionSphere;
    public SuperCollisionType superCollisionType;
    public GameObject gameObject;
    public Vector3 point;
    public Vector3 normal;
    #endregion
}
