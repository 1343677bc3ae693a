/*
 * Controls the look of one mounted item: it rotates the item transform around Y, measures the mesh
 * height, and sets shader emission and texture offset on a material copy. That copy is created
 * lazily from the child MeshRenderer and destroyed with this component. Awake caches the renderer
 * and applies the texture offset, and SetStatus later turns emission on only for the selected
 * status.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class MountedItem : MonoBehaviour
    {
        [SerializeField] private Transform itemTransform;
        [SerializeField] private Vector2 rotationYRange = new Vector2(-30f, 30f);
        [SerializeField] private Vector2 itemTextureOffset;
        
        [SerializeField] private bool overrideGizmoPosY;
        [SerializeField] private float gizmoPosY = 0.6f;

        [SerializeField] private bool overrideEmissionIntensity;
        [SerializeField] private float emissionIntensity = 1f;
        
        private static readonly int EmissionIntensityPropertyID = Shader.PropertyToID("_EmissionIntensity");
        private static readonly int TextureOffsetID = Shader.PropertyToID("_TextureOffset");

        private Renderer _renderer;
        private Material _instancedMaterial;
        
        private GameObject _centerObj;
        public Transform ItemTransform => itemTransform;

        public Vector2 RotationYRange => rotationYRange;

        /// <summary>
        /// Reading Renderer.material makes Unity create a copy of the material for that renderer,
        /// so the copy is cached here and destroyed in OnDestroy. The renderer is also looked up
        /// here in case the getter runs before Awake.
        /// </summary>
        public Material InstancedMaterial
        {
            get
            {
                if (_instancedMaterial == null)
                {
                    if (_renderer == null)
                    {
                        _renderer = itemTransform.GetComponentInChildren<MeshRenderer>();
                    }
                    _instancedMaterial = _renderer.material;
                }

                return _instancedMaterial;
            }
        }
        
        /// <summary>
        /// localEulerAngles returns a copy, so the setter changes y on that copy and assigns it
        /// back; the other axes keep their values.
        /// </summary>
        public float ItemRotationY
        {
            get => itemTransform.localEulerAngles.y;
            set
            {
                var visualEulerAngles = itemTransform.localEulerAngles;
                visualEulerAngles.y = value;
                itemTransform.localEulerAngles = visualEulerAngles;
            }
        }

        /// <summary>
        /// The offset is set only when it is non-zero, so an item without an offset does not create
        /// a material copy in Awake.
        /// </summary>
        private void Awake()
        {
            _renderer = itemTransform.GetComponentInChildren<MeshRenderer>();
            if (itemTextureOffset != Vector2.zero)
            {
                InstancedMaterial.SetVector(TextureOffsetID, itemTextureOffset);
            }
        }

        /// <summary>
        /// Does nothing until a renderer has been found. Selected uses emissionIntensity when the
        /// override is set, and 1 otherwise; any other status sets the emission to 0.
        /// </summary>
        public void SetStatus(ItemPlayStatus status)
        {
            if (_renderer == null)
            {
                return;
            }

            if (status == ItemPlayStatus.Selected)
            {
                InstancedMaterial.SetFloat(EmissionIntensityPropertyID, overrideEmissionIntensity ? emissionIntensity : 1f);
            }
            else
            {
                InstancedMaterial.SetFloat(EmissionIntensityPropertyID, 0f);
            }
        }

        /// <summary>
        /// World-space top of the child mesh above this object's pivot; for example, a bounds max y
        /// of 1.8 with the object at y 0.5 gives 1.3.
        /// </summary>
        public float MeasureHeight()
        {
            var bound = itemTransform.GetComponentInChildren<MeshRenderer>().bounds;
            var baseline = transform.position.y;
            return bound.max.y - baseline;
        }

        /// <summary>
        /// Draws a red 0.2-unit cube 0.75 above the pivot, or at gizmoPosY when the override is
        /// set.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(1, 0, 0);
            Gizmos.DrawWireCube(transform.position + new Vector3(0, overrideGizmoPosY ? gizmoPosY : 0.75f, 0), Vector3.one * 0.2f);
        }

        /// <summary>
        /// Creates at most one marker cube per instance as a sibling of this object, scaled to 0.1
        /// and placed at the bounds centre of the first MeshRenderer under this object. It logs the
        /// bounds as errors.
        /// </summary>
        public void CreateCenterObjectTest()
        {
            if (_centerObj == null)
            {
                _centerObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                _centerObj.name = $"Center {transform.name}";
                _centerObj.transform.parent = transform.parent;
                Debug.LogError("Create Center Object");
                var meshRenderer = (MeshRenderer)GetComponentInChildren<MeshRenderer>();
                if (meshRenderer)
                {
                    Debug.LogError($"Mesh - bound size: {meshRenderer.bounds.size} - local bound size: {meshRenderer.localBounds.size} - bound center: {meshRenderer.bounds.center} - local bound center: {meshRenderer.localBounds.center}");
                }
                _centerObj.transform.position = meshRenderer.bounds.center;
                _centerObj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            }
        }

        /// <summary>
        /// Returns a new object at the scene root, placed at the mesh bounds centre, or left at the
        /// origin when no MeshRenderer is found; the caller owns it.
        /// </summary>
        public GameObject CreateCenterObject()
        {
            var obj = new GameObject("Center");
            obj.name = $"Center {transform.name}";
            obj.transform.localScale = Vector3.one;
            var meshRenderer = (MeshRenderer)GetComponentInChildren<MeshRenderer>();
            if (meshRenderer)
            {
                obj.transform.position = meshRenderer.bounds.center;
            }
            return obj;
        }

        /// <summary>
        /// Destroys only the material copy this component created; the renderer's shared material
        /// is not destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            if (_instancedMaterial != null)
            {
                Destroy(_instancedMaterial);
                _instancedMaterial = null;
            }
        }
    }

}
