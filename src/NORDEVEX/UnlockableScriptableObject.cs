using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Base of the assets that a quest can unlock: characters, items and features.
    /// </summary>
    public class UnlockableScriptableObject : ScriptableObject
    {
    }
}
