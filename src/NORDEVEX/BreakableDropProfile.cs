/*
 * Data asset listing drop chances per breakable type. BreakableDropRuleProcessor builds one roll
 * table from each profile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/BreakableDropProfile")]
    public class BreakableDropProfile : ScriptableObject
    {
        public List<BreakableDropChance> chances;
    }
}
