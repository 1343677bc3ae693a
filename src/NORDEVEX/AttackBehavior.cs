using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Base of the attack logic that a weapon prefab can carry beside its item player; the
    /// character manager injects it when the weapon is loaded.
    /// </summary>
    public class AttackBehavior : MonoBehaviour
    {
    }
}
