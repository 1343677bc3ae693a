using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The frame ranges of a unit's baked animation, one entry per state, played by the
    /// AnimatorSystem at frameRate frames per second.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Animation/FrameAnimationData")]
    public class FrameAnimationData : ScriptableObject
    {
        [Serializable]
        public class AnimationStateData
        {
            public AnimStateID stateID;
            public int frameStart;
            public int frameEnd;
            public bool loop;
            /// <summary>State entered when a non-looping state reaches frameEnd.</summary>
            public AnimStateID nextState;
        }

        public float frameRate = 30f;
        public AnimStateID initialState;
        public List<AnimationStateData> animationStates = new List<AnimationStateData>();

        /// <summary>Index of the state in animationStates, or -1 when it has none.</summary>
        public int GetStateIndex(AnimStateID stateID)
        {
            for (int i = 0; i < animationStates.Count; i++)
            {
                if (animationStates[i].stateID == stateID)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
