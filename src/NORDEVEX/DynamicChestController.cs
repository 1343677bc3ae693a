/*
 * Resizes and moves a chest model so that it covers a requested rectangle on the XZ plane. Awake
 * calls Initialization once, which stores the board renderer's world bounds as the reference,
 * gives the lid the chest's material instance, and zeroes the _SizeX and _SizeY shader floats on
 * the board and chest materials. SetEnclosingArea sets width, then height, then centre. Width and
 * height tween those floats by how far the request exceeds the reference. AlignCenter then tweens
 * the transform so the centre of the requested area lands on the target point.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class DynamicChestController : MonoBehaviour
    {
        [SerializeField] private Transform boardLayerTransform;
        [SerializeField] private Transform lidTransform;
        [SerializeField] private Transform chestTransform;
        [SerializeField] private float scaleDuration;

        /// <summary>
        /// Only the x component is read here. It is the lowest shift passed to the shaders, so
        /// shrinking below the reference is clamped.
        /// </summary>
        [SerializeField] private Vector2 ShiftRange = new Vector2(-32, 1000);
        [SerializeField] private Ease scaleEase = Ease.Linear;
        private static readonly int ID_SizeY = Shader.PropertyToID("_SizeY");
        private static readonly int ID_SizeX = Shader.PropertyToID("_SizeX");
        /// <summary>
        /// Converts world-space half-growth into shader units, after dividing by the local scale on
        /// that axis.
        /// </summary>
        private static readonly float ParamFactor = 100;

        private Bounds _contentOriginalBounds;
        private Bounds _currentBounds;
        private bool _initialized;

        private MeshRenderer _rendererBoard;
        private MeshRenderer _rendererChest;
        private MeshRenderer _rendererLid;
        private Material _materialChest;
        private Material _materialBoard;
        private List<Material> _materials;

        /// <summary>
        /// This is the reference corner at minimum x and maximum z, at the centre's y. Before
        /// initialization it reads the bounds directly, so gizmos still draw in edit mode.
        /// </summary>
        public Vector3 OriginalMinXMaxZCorner
        {
            get
            {
                if (_initialized == false)
                {
                    _contentOriginalBounds = GetOriginalBounds();
                }
                
                return _contentOriginalBounds.center +
                       (new Vector3(-_contentOriginalBounds.extents.x, 0, _contentOriginalBounds.extents.z));
            }
        }

        /// <summary>
        /// The x coordinate stays at the reference centre. The z coordinate is the max-z edge minus
        /// half the current depth, so depth grows away from that edge. Example: reference centre z
        /// 0 and depth 2 give an edge at 1; a current depth of 4 gives a centre z of -1.
        /// </summary>
        public Vector3 CurrentBoundCenter
        {
            get
            {
                var v = OriginalMinXMaxZCorner;
                v.x += _contentOriginalBounds.size.x / 2;
                v.z -= _currentBounds.size.z / 2;

                return v;
            }
        }

        public Bounds CurrentBounds => _currentBounds;

        public void Initialization()
        {
            if (_initialized)
            {
                return;
            }
            
            _initialized = true;
            _contentOriginalBounds = GetOriginalBounds();
            _currentBounds = _contentOriginalBounds;
            
            _rendererBoard = boardLayerTransform.GetComponent<MeshRenderer>();
            _rendererChest = chestTransform.GetComponent<MeshRenderer>();
            _rendererLid = lidTransform.GetComponent<MeshRenderer>();

            _materialBoard = _rendererBoard.material;
            _materialChest = _rendererChest.material;

            // The lid shares the chest's material instance, so the tweens applied to the chest
            // also reach the lid.
            _rendererLid.material = _materialChest;
            _materials = new List<Material>()
            {
                _materialBoard, _materialChest
            };
            _materials.ForEach(m =>
            {
                m.SetFloat(ID_SizeX, 0);
                m.SetFloat(ID_SizeY, 0);
            });
        }

        private void Awake()
        {
            Initialization();
        }
        

        public void SetEnclosingArea(Vector3 center, Vector3 size)
        {
            SetEnclosingWidth(size.x);
            SetEnclosingHeight(size.z);
            AlignCenter(center);
        }

        public void SetEnclosingWidth(float width)
        {
            var b = _currentBounds.size;
            b.x = width;
            _currentBounds.size = b;
            // Example: width 3 over a reference of 2 gives 0.5 per side; at scale 1 that is a
            // shift of 50.
            var shiftWidth = (_currentBounds.size.x - _contentOriginalBounds.size.x) / 2;
            var shiftX = shiftWidth * ParamFactor / transform.localScale.x;
            if (shiftX < ShiftRange.x)
            {
                shiftX = ShiftRange.x;
            }

            _materials.ForEach(m =>
            {
                m.DOFloat(shiftX, ID_SizeX, scaleDuration).SetEase(scaleEase);
            });
        }

        public void SetEnclosingHeight(float height)
        {
            var b = _currentBounds.size;
            b.z = height;
            var v = _currentBounds.center;
            // Keeps the max-z edge of the area fixed while the depth changes.
            v.z = OriginalMinXMaxZCorner.z - height / 2;
            _currentBounds.size = b;
            _currentBounds.center = v;
            var shiftHeight = (_currentBounds.size.z - _contentOriginalBounds.size.z) / 2;
            // The depth is converted using the z scale, but the value feeds the shader's Y
            // parameter.
            var shiftY = shiftHeight * ParamFactor / transform.localScale.z;
            if (shiftY < ShiftRange.x)
            {
                shiftY = ShiftRange.x;
            }

            _materials.ForEach(m =>
            {
                m.DOFloat(shiftY, ID_SizeY, scaleDuration).SetEase(scaleEase);
            });
        }
        

        public void AlignCenter(Vector3 centerPoint)
        {
            // Re-reads the bounds so the centre is measured from wherever the renderer currently
            // sits.
            _contentOriginalBounds = GetOriginalBounds();
            var currentCenter = CurrentBoundCenter;

            var shiftX = centerPoint.x - currentCenter.x;
            var shiftZ = centerPoint.z - currentCenter.z;

            var dest = transform.position + new Vector3(shiftX, 0, shiftZ);

            transform.DOMove(dest, scaleDuration).SetEase(scaleEase);

            // DOMove animates over scaleDuration, so the bounds read here still sit at the old
            // position. The shift is added by hand so the reference matches the destination.
            _contentOriginalBounds = GetOriginalBounds();
            _contentOriginalBounds.center += new Vector3(shiftX, 0, shiftZ);
            _currentBounds.center = CurrentBoundCenter;
        }
        
        private Bounds GetOriginalBounds()
        {
            // These are world-space renderer bounds, so the result follows the transform's current
            // position and scale.
            return boardLayerTransform.GetComponent<MeshRenderer>().bounds;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            var contentBound = GetOriginalBounds();
            // Adds a little height so a flat board still shows a visible box.
            contentBound.size += new Vector3(0, 0.1f, 0);
            Gizmos.DrawWireCube(contentBound.center, contentBound.size);

            Gizmos.DrawWireCube(OriginalMinXMaxZCorner, new Vector3(.02f, .5f, .02f));
            Gizmos.DrawWireCube(CurrentBoundCenter, new Vector3(.02f, .4f, .02f));

            // _currentBounds holds meaningful values only after Initialization has run.
            if (_initialized)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireCube(_currentBounds.center, _currentBounds.size);
            }
        }

        private void ShowBoardBounds()
        {
            Debug.Log("Bounds = " + boardLayerTransform.GetComponent<MeshRenderer>().bounds);
        }

        private void AlignCenterToTransform(Transform tf)
        {
            AlignCenter(tf.transform.position);
        }
    }
}
