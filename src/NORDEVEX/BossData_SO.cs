/*
 * Empty ScriptableObject base class for the boss data assets.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class BossData_SO : ScriptableObject
    {
        
    }
}
