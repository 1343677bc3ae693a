/*
 * Serializable pair of ECS entities, one non-physics and one physics-converted.
 */
using Unity.Entities;
using System;
using Unity.Collections;

namespace NORDEVEX
{
    [Serializable]
    public struct PhysicsPropData
    {
        public Entity entityNonPhysics;
        public Entity entityPhysicsConvert;
    }
}
