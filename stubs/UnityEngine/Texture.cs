// Stand-in for UnityEngine.Texture: image data; keeps its size, holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] private int _width;
        [SerializeField] private int _height;

        public int width
        {
            get => _width;
            protected set => _width = value;
        }

        public int height
        {
            get => _height;
            protected set => _height = value;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        RGBAFloat = 20
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public enum FilterMode
    {
        Bilinear = 1
    }
}
