/*
 * Adds two timed pools of anchor points, top and forward, to AnchoringManager. Initialization
 * gathers the children of two container transforms whose names start with prefix into a free list
 * per pool, then copies each list into a source list. The getters take an anchor out of the free
 * list, give it a hold time and return its world position. LateUpdate returns anchors to the free
 * list once their time runs out. When a free list is empty, the getters fall back to Pick over the
 * whole source list.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;
using static NORDEVEX.FSM.StateID;

namespace NORDEVEX
{
    public class FinalBossAnchoringManager : AnchoringManager
    {
        [SerializeField] private Transform anchorsTopContainerTransform;
        [SerializeField] private Transform anchorsForwardContainerTransform;
        
        private List<AnchorInfo> _anchorsTop = new List<AnchorInfo>();
        private List<AnchorInfo> _sourceAnchorsTop = new List<AnchorInfo>();
        private List<AnchorInfo> _usedAnchorsTop = new List<AnchorInfo>();
        
        private List<AnchorInfo> _anchorsForward = new List<AnchorInfo>();
        private List<AnchorInfo> _sourceAnchorsForward = new List<AnchorInfo>();
        private List<AnchorInfo> _usedAnchorsForward = new List<AnchorInfo>();

        /// <summary>
        /// Calls only Initialization, not base.Awake.
        /// </summary>
        protected override void Awake()
        {
            Initialization();
        }

        protected override void Initialization()
        {
            base.Initialization();
            
            for (int i = 0; i < anchorsTopContainerTransform.childCount; i++)
            {
                Transform aTransform = anchorsTopContainerTransform.GetChild(i);
                if(!aTransform.name.StartsWith(prefix)) continue;
                
                // idSeed keeps increasing across both loops, so top and forward anchors never
                // share an id.
                _anchorsTop.Add(new AnchorInfo
                {
                    id = idSeed++,
                    layer = -1,
                    transform = aTransform,
                    localPosition = aTransform.localPosition,
                    time = 0f
                });
            }
            
            for (int i = 0; i < anchorsForwardContainerTransform.childCount; i++)
            {
                Transform aTransform = anchorsForwardContainerTransform.GetChild(i);
                if(!aTransform.name.StartsWith(prefix)) continue;
                
                _anchorsForward.Add(new AnchorInfo
                {
                    id = idSeed++,
                    layer = -1,
                    transform = aTransform,
                    localPosition = aTransform.localPosition,
                    time = 0f
                });
            }
            
            // Copied after both loops, so the source lists keep every anchor for the fallback even
            // while the free lists shrink.
            _sourceAnchorsTop.AddRange(_anchorsTop);
            _sourceAnchorsForward.AddRange(_anchorsForward);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (_usedAnchorsTop.Count > 0)
            {
                float aDeltaTime = Time.deltaTime;
                
                // Iterates backwards so RemoveAt(i) cannot shift an entry that has not been
                // visited yet. An anchor whose decremented time reaches 0 or below goes back to
                // the free list.
                for (int i = _usedAnchorsTop.Count - 1; i >= 0; --i)
                {
                    AnchorInfo aAnchorInfo = _usedAnchorsTop[i];
                    aAnchorInfo.time -= aDeltaTime;
                    
                    if (aAnchorInfo.time <= 0f)
                    {
                        _usedAnchorsTop.RemoveAt(i);
                        _anchorsTop.Add(aAnchorInfo);
                    }
                }
            }
            
            if (_usedAnchorsForward.Count > 0)
            {
                // Same countdown as the top pool, kept separate so each pool recycles only its own
                // anchors.
                float aDeltaTime = Time.deltaTime;
                
                for (int i = _usedAnchorsForward.Count - 1; i >= 0; --i)
                {
                    AnchorInfo aAnchorInfo = _usedAnchorsForward[i];
                    aAnchorInfo.time -= aDeltaTime;
                    
                    if (aAnchorInfo.time <= 0f)
                    {
                        _usedAnchorsForward.RemoveAt(i);
                        _anchorsForward.Add(aAnchorInfo);
                    }
                }
            }
        }
        
        public Vector3 GetTemporaryAnchorTop(float usageTimeModifier)
        {
            if (_anchorsTop.Count > 0)
            {
                // Next's upper bound is included, so any free anchor can be picked.
                int aIndex = _random.Next(0, _anchorsTop.Count - 1);
                
                AnchorInfo aAnchorInfo = _anchorsTop[aIndex];
                _anchorsTop.RemoveAt(aIndex);
                
                // Example: anchorUsageTime 2 with usageTimeModifier 1.5 holds the anchor for 3
                // seconds. A modifier of 0 lets the next LateUpdate free it.
                aAnchorInfo.time = anchorUsageTime * usageTimeModifier;
                _usedAnchorsTop.Add(aAnchorInfo);
                
                return aAnchorInfo.transform.position;
            }
            
            // Fallback when every top anchor is held: the returned anchor may still be in use, and
            // no timer is started.
            return _sourceAnchorsTop.Pick().transform.position;
        }

        public Vector3 GetTemporaryAnchorForward(float usageTimeModifier)
        {
            if (_anchorsForward.Count > 0)
            {
                int aIndex = _random.Next(0, _anchorsForward.Count - 1);
                
                AnchorInfo aAnchorInfo = _anchorsForward[aIndex];
                _anchorsForward.RemoveAt(aIndex);
                
                aAnchorInfo.time = anchorUsageTime * usageTimeModifier;
                _usedAnchorsForward.Add(aAnchorInfo);
                
                return aAnchorInfo.transform.position;
            }
            
            return _sourceAnchorsForward.Pick().transform.position;
        }
    }
}
