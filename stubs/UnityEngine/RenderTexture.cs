// Stand-in for UnityEngine.RenderTexture: a render target that keeps its size; nothing is drawn into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        static RenderTexture()
        {
            EngineLoop.Resetting += () => active = null;
        }

        private RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>The render texture that ReadPixels reads from; null is the screen.</summary>
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => new RenderTexture(width, height, depthBuffer, format);

        /// <summary>Gives back a texture from GetTemporary: the stand-in keeps no pool of them.</summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        /// <summary>Frees the texture's memory on the graphics card: there is none.</summary>
        public void Release()
        {
        }
    }
}
