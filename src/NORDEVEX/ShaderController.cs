using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// While enabled, advances a float property of the renderer's material by speed each second,
    /// which drives the shader's animation.
    /// </summary>
    public class ShaderController : MonoBehaviour
    {
        [SerializeField] private Renderer targetRenderer;
        [SerializeField] private string propertyName = "_Progress";
        [SerializeField] private float speed = 1f;

        private float _value;

        private void Update()
        {
            if (targetRenderer == null)
            {
                return;
            }

            _value += Time.deltaTime * speed;
            targetRenderer.material.SetFloat(propertyName, _value);
        }
    }
}
