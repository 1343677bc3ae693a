/*
 * Builds a spinning ring of empty anchor objects around this transform and lends them out one at a
 * time. ConfigureRingCapacity rebuilds the anchors evenly around the vertical axis, with random
 * height and radius jitter and random animation start times. Update spins the whole ring at
 * spinSpeed degrees per second and makes each free anchor bob up and push outward, driven by two
 * looping curve cycles. GetAnchor and ReleaseAnchor move anchors between the free and used lists,
 * and the handle id is the key used to find an anchor again.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NORDEVEX {
    public class RingAnchorController : MonoBehaviour, IRingProvider {
        /// <summary>
        /// Base distance of each anchor from the center. jitterRadius is added to it once per
        /// anchor.
        /// </summary>
        [SerializeField]
        private float ringRadius = 1f;

        [SerializeField]
        private float ringHeight = .5f;

        [SerializeField]
        private float spinSpeed = 60;

        /// <summary>
        /// Jitter ranges hold a minimum in x and a maximum in y, both fed to Random.Range.
        /// </summary>
        [Header("Jitter")]
        [SerializeField]
        private Vector2 jitterHeight = new Vector2(-.1f, .1f);

        [SerializeField]
        private Vector2 jitterRadius = new Vector2(-.05f, .05f);

        /// <summary>
        /// Start timers are fractions of their cycle. With a 4 s cycle and (0, 1), timer1 starts
        /// between 0 and 4 s, so anchors bob out of phase.
        /// </summary>
        [SerializeField]
        private Vector2 jitterTime1 = new Vector2(0f, 1f);

        [SerializeField]
        private Vector2 jitterTime2 = new Vector2(0f, 1f);

        [Header("Animation")]
        [SerializeField]
        private float floatingCycleDuration = 4f;

        /// <summary>
        /// The curve is sampled at normalized cycle time, and its output is the lerp factor between
        /// the remap min and max.
        /// </summary>
        [SerializeField]
        private AnimationCurve floatingCycleCurve;

        [SerializeField]
        private float floatingCycleRemapMin;

        [SerializeField]
        private float floatingCycleRemapMax = .1f;

        [SerializeField]
        private float extrudingCycleDuration = 4f;

        [SerializeField]
        private AnimationCurve extrudingCycleCurve;

        [SerializeField]
        private float extrudingCycleRemapMin;

        [SerializeField]
        private float extrudingCycleRemapMax = .1f;

        /// <summary>
        /// Anchors move from this list to _usedAnchorHandles on GetAnchor and are added back on
        /// ReleaseAnchor, so an id sits in one list at a time.
        /// </summary>
        private List<RingAnchorInfo> _anchorHandles = new List<RingAnchorInfo>();
        /// <summary>
        /// Anchors currently lent out by GetAnchor; these are not animated.
        /// </summary>
        private List<RingAnchorInfo> _usedAnchorHandles = new List<RingAnchorInfo>();

        /// <summary>
        /// direction and localPosition hold the rest pose that the floating animation offsets from
        /// every frame. The timers track each anchor's place in the two cycles.
        /// </summary>
        public class RingAnchorInfo {
            public int id;
            public Transform transform;

            public Vector3 direction;
            public Vector3 localPosition;

            public float timer1;
            public float timer2;
        }

        /// <summary>
        /// Spreads anchors by id over the combined count of both lists; the jitter is rolled again
        /// on every call.
        /// </summary>
        void UpdatePosition() {
            // Only the transforms are written here; the stored localPosition and direction keep
            // their old values.
            List<RingAnchorInfo> allAnchors = new List<RingAnchorInfo>();
            allAnchors.AddRange(_anchorHandles);
            allAnchors.AddRange(_usedAnchorHandles);

            int count = allAnchors.Count;

            if ( count == 0 ) return;

            // With 4 anchors, the step is 90°, so id 1 points along Vector3.right.
            float angleStep = 360f / count;

            foreach ( var anchorHandle in allAnchors ) {
                int id = anchorHandle.id;
                Vector3 dir = Quaternion.Euler( 0, angleStep * id, 0 ) * Vector3.forward;

                float height = ringHeight + Random.Range( jitterHeight.x, jitterHeight.y );
                float radius = ringRadius + Random.Range( jitterRadius.x, jitterRadius.y );

                anchorHandle.transform.localPosition = dir * radius + new Vector3( 0, height );
                Debug.Log("Update idx "+id+" handle "+anchorHandle);
            }
        }

        int _capacity;

        public void ConfigureRingCapacity(int capacity, bool clean) {
            // Both lists are emptied below, so ids restart at 0 and handles given out earlier no
            // longer match a used anchor.
            RGUtility.ClearChildren( transform );
            
            _capacity = capacity;
            _anchorHandles.Clear();
            _usedAnchorHandles.Clear();

            // Zero or a negative capacity leaves no anchors, and GetAnchor then returns id -1.
            if ( capacity <= 0 ) return;

            float angleStep = 360f / capacity;

            for ( int i = 0; i < _capacity; i++ ) {
                var anchor = new GameObject( "RingAnchor_" + i );
                var anchorTransform = anchor.transform;
                anchorTransform.SetParent( transform );

                // Rotating forward (0,0,1) about Y. With capacity 3, the anchors sit at 0°, 120°
                // and 240°.
                Vector3 dir = Quaternion.Euler( 0, angleStep * i, 0 ) * Vector3.forward;

                float height = ringHeight + Random.Range( jitterHeight.x, jitterHeight.y );
                float radius = ringRadius + Random.Range( jitterRadius.x, jitterRadius.y );

                // With radius 1 and height 0.5, anchor 0 rests at (0, 0.5, 1) before jitter.
                Vector3 pos = dir * radius + new Vector3( 0, height );

                anchorTransform.localPosition = pos;
                _anchorHandles.Add( new RingAnchorInfo {
                    id = i,
                    transform = anchorTransform,
                    timer1 = Random.Range( floatingCycleDuration * jitterTime1.x,
                        floatingCycleDuration * jitterTime1.y ),
                    timer2 = Random.Range( extrudingCycleDuration * jitterTime2.x,
                        extrudingCycleDuration * jitterTime2.y ),
                    direction = dir,
                    localPosition = pos
                } );
            }
        }

        /// <summary>
        /// Hands out the first free anchor, or a handle with id -1 when all are in use. The anchor
        /// leaves _anchorHandles, so Update stops animating it until it is released.
        /// </summary>
        public AnchorHandle GetAnchor() {
            // The remove inside the loop is followed at once by return, so the enumerator is never
            // advanced after the list changes.
            foreach ( var anchorHandle in _anchorHandles ) {
                bool used = _usedAnchorHandles.Any( x => x.id == anchorHandle.id );

                if ( !used ) {
                    _anchorHandles.Remove( anchorHandle );
                    _usedAnchorHandles.Add( anchorHandle );

                    return new AnchorHandle {
                        id = anchorHandle.id,
                        transform = anchorHandle.transform
                    };
                }
            }

            return new AnchorHandle { id = -1 };
        }

        public void ReleaseAnchor(AnchorHandle anchorHandle) {
            // Unknown ids, including -1, are ignored. A released anchor is appended to the end of
            // the free list, which changes the order GetAnchor hands anchors out.
            int foundIndex = _usedAnchorHandles.FindIndex( x => x.id == anchorHandle.id );

            if ( foundIndex != -1 ) {
                var anchor = _usedAnchorHandles[foundIndex];
                _usedAnchorHandles.RemoveAt( foundIndex );
                _anchorHandles.Add( anchor );
            }
        }

        void Update() {
            // The angle grows without wrapping and sets world rotation. At 60 degrees per second,
            // the ring turns once every 6 s.
            angle += spinSpeed * Time.deltaTime;
            transform.rotation = Quaternion.Euler( 0, angle, 0 );

            // Only free anchors bob, so a lent anchor keeps the pose it had when it was taken.
            foreach ( var anchorHandle in _anchorHandles ) {
                ProcessFloatingAnimation( anchorHandle );
            }
        }

        float angle;

        void ProcessFloatingAnimation(RingAnchorInfo anchorInfo) {
            // A timer that passes its duration resets to 0 rather than keeping the overshoot.
            anchorInfo.timer1 += Time.deltaTime;

            if ( anchorInfo.timer1 > floatingCycleDuration ) {
                anchorInfo.timer1 = 0;
            }

            anchorInfo.timer2 += Time.deltaTime;

            if ( anchorInfo.timer2 > extrudingCycleDuration ) {
                anchorInfo.timer2 = 0;
            }

            // With a 4 s cycle and timer1 at 1 s, t1 is 0.25. The curve value v then maps to
            // Lerp(0, 0.1, v) with the default remap.
            float t1 = Mathf.Clamp01( anchorInfo.timer1 / floatingCycleDuration );
            float val1 = floatingCycleCurve.Evaluate( t1 );

            float remap1 = Mathf.Lerp( floatingCycleRemapMin, floatingCycleRemapMax, val1 );

            float t2 = Mathf.Clamp01( anchorInfo.timer2 / extrudingCycleDuration );
            float val2 = extrudingCycleCurve.Evaluate( t2 );

            float remap2 = Mathf.Lerp( extrudingCycleRemapMin, extrudingCycleRemapMax, val2 );

            // The final position is the rest pose, raised by remap1 and pushed outward along the
            // anchor's direction by remap2.
            anchorInfo.transform.localPosition = anchorInfo.localPosition + new Vector3( 0, remap1, 0 ) +
                                                 anchorInfo.direction * remap2;
        }
    }
}
