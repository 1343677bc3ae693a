/*
 * Serializable movement defaults: a wandering behavior with its config, a keep-distance behavior
 * and the float distance it keeps.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct WanderingBehaviourDefaultData
    {
        public WanderingBehavior wanderingBehavior;
        public WanderingBehaviorConfig wanderingBehaviorConfig;
        public KeepDistanceBehavior keepDistanceBehavior;
        public float keepDistance;
    }
}
