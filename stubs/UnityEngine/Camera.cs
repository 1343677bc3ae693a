// Stand-in for UnityEngine.Camera: keeps its settings and does the projection math between world and screen; renders nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The vertical field of view in degrees.</summary>
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private float _nearClipPlane = 0.3f;

        /// <summary>The first enabled camera tagged "MainCamera" in the scene.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        [field: SerializeField] public bool orthographic { get; set; }

        /// <summary>Half the height of the view, in world units, when orthographic.</summary>
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;

        [field: SerializeField] public int cullingMask { get; set; } = -1;

        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        [field: SerializeField] public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>The render texture drawn into instead of the screen; its size is the view's size.</summary>
        [field: SerializeField] public RenderTexture targetTexture { get; set; }

        private float PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        private float PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        private float Aspect => PixelHeight > 0f ? PixelWidth / PixelHeight : 1f;

        /// <summary>Half the view's height at one unit in front of the camera.</summary>
        private float TanHalfFov => (float)Math.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Draws the view: there is nothing to draw with.</summary>
        public void Render()
        {
        }

        /// <summary>The screen pixel of a world point; z is its depth in front of the camera in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfWidth, halfHeight;
            if (orthographic)
            {
                halfHeight = orthographicSize;
                halfWidth = orthographicSize * Aspect;
            }
            else
            {
                halfHeight = view.z * TanHalfFov;
                halfWidth = halfHeight * Aspect;
            }
            return new Vector3(
                (view.x / halfWidth + 1f) * 0.5f * PixelWidth,
                (view.y / halfHeight + 1f) * 0.5f * PixelHeight,
                view.z);
        }

        /// <summary>The screen point as a fraction of the screen: (0,0) bottom left, (1,1) top right.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z);

        /// <summary>The ray from the near plane through a screen pixel into the world.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = pos.x / PixelWidth * 2f - 1f;
            float y = pos.y / PixelHeight * 2f - 1f;
            var rotation = transform.rotation;
            if (orthographic)
            {
                var local = new Vector3(x * orthographicSize * Aspect, y * orthographicSize, _nearClipPlane);
                return new Ray(transform.position + rotation * local, rotation * Vector3.forward);
            }
            var direction = new Vector3(x * TanHalfFov * Aspect, y * TanHalfFov, 1f);
            return new Ray(transform.position + rotation * (direction * _nearClipPlane), rotation * direction);
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }
}
