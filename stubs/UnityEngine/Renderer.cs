// Stand-in for UnityEngine.Renderer: keeps its materials, property block and settings, draws nothing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = Array.Empty<Material>();
        [SerializeField] private ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;
        private bool[] _owned = Array.Empty<bool>();
        /// <summary>
        /// Unity's SetPropertyBlock takes null to clear the overrides; here null throws, because
        /// CopyFrom reads the other block's fields.
        /// </summary>
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => _shadowCastingMode;
            set => _shadowCastingMode = value;
        }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0)
                {
                    sharedMaterials = new[] { value };
                    return;
                }
                _materials[0] = value;
                Owned[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set
            {
                _materials = (Material[])(value ?? Array.Empty<Material>()).Clone();
                _owned = new bool[_materials.Length];
            }
        }

        /// <summary>The first material, as this renderer's own copy: the shared one is copied the first time, as the engine does.</summary>
        public Material material
        {
            get => _materials.Length > 0 ? Instance(0) : null;
            set
            {
                sharedMaterial = value;
                Owned[0] = true;
            }
        }

        /// <summary>All materials as this renderer's own copies.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                {
                    Instance(i);
                }
                return (Material[])_materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < _owned.Length; i++)
                {
                    _owned[i] = true;
                }
            }
        }

        /// <summary>The box around the mesh in this object's own space.</summary>
        public Bounds localBounds => MeshBounds;

        /// <summary>The world-space box around the mesh: the local box carried through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var local = MeshBounds;
                var e = local.extents;
                var x = transform.TransformVector(new Vector3(e.x, 0f, 0f));
                var y = transform.TransformVector(new Vector3(0f, e.y, 0f));
                var z = transform.TransformVector(new Vector3(0f, 0f, e.z));
                var extents = new Vector3(
                    Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x),
                    Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y),
                    Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                return new Bounds(transform.TransformPoint(local.center), extents * 2f);
            }
        }

        internal virtual Bounds MeshBounds => default;

        /// <summary>Keeps a copy of the block's values, which override the materials' for this renderer.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block.CopyFrom(properties);

        private bool[] Owned
        {
            get
            {
                if (_owned.Length != _materials.Length)
                {
                    Array.Resize(ref _owned, _materials.Length);
                }
                return _owned;
            }
        }

        private Material Instance(int index)
        {
            if (!Owned[index] && _materials[index] != null)
            {
                _materials[index] = new Material(_materials[index]) { name = _materials[index].name + " (Instance)" };
            }
            Owned[index] = true;
            return _materials[index];
        }
    }
}
