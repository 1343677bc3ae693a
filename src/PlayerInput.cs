/*
 * One frame's player input: a movement vector, a mouse vector and a jump flag.
 */
using UnityEngine;

#region Using Directives
#endregion
public struct PlayerInput
{
    #region Public & Internal Fields & Constants
    public Vector3 MoveInput;
    public Vector2 MouseInput;
    public bool JumpInput;
    #endregion
}
