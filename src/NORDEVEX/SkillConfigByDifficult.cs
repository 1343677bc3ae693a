/*
 * Serializable pairing of a DifficultyID with a final boss sword skill config.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct SkillConfigByDifficult
    {
        public DifficultyID difficultyID;
        public FinalBoss_SwordWeapon_SkillConfig configData;
    }
}
