/*
 * Serializable references to a collider and a rigidbody alongside a FinalBossSwordWeapon.
 */
using UnityEngine;
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct WeaponGravityData
    {
        public Collider collider;
        public Rigidbody rigidbody;
        public FinalBossSwordWeapon finalBossSwordWeapon;
    }
}
