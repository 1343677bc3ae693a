using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Gives a renderer its own copy of its material, so property changes affect that renderer
    /// only. Dispose puts the original material back and destroys the copy.
    /// </summary>
    public class InstancedMaterialHelper : IDisposable
    {
        private Renderer _renderer;
        private Material _originalMaterial;
        private Material _instancedMaterial;

        public InstancedMaterialHelper(Renderer renderer)
        {
            _renderer = renderer;
            _originalMaterial = renderer.sharedMaterial;
            _instancedMaterial = _originalMaterial != null ? new Material(_originalMaterial) : null;
            if (_instancedMaterial != null)
            {
                renderer.sharedMaterial = _instancedMaterial;
            }
        }

        /// <summary>
        /// The renderer's own copy of the material; null when the renderer had no material.
        /// </summary>
        public Material InstancedMaterial => _instancedMaterial;

        public void Dispose()
        {
            if (_renderer && _instancedMaterial != null && _renderer.sharedMaterial == _instancedMaterial)
            {
                _renderer.sharedMaterial = _originalMaterial;
            }

            if (_instancedMaterial != null)
            {
                UnityEngine.Object.Destroy(_instancedMaterial);
            }

            _instancedMaterial = null;
            _originalMaterial = null;
            _renderer = null;
        }
    }
}
