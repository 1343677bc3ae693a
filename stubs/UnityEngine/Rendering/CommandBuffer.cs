// Stand-in for UnityEngine.Rendering.CommandBuffer: a list of drawing commands; there is no graphics card, so each command does nothing.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        public void Clear()
        {
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj)
        {
        }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
        {
        }

        public void CopyTexture(RenderTargetIdentifier src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            RenderTargetIdentifier dst, int dstElement, int dstMip, int dstX, int dstY)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat)
        {
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format)
        {
        }

        public void SetGlobalFloat(string name, float value)
        {
        }
    }

    public static class CommandBufferPool
    {
        /// <summary>
        /// Makes a new buffer on each call and ignores the name, whereas the render pipeline's pool
        /// reuses released buffers and names them; Release here pools nothing.
        /// </summary>
        public static CommandBuffer Get(string name) => new CommandBuffer();

        public static void Release(CommandBuffer buffer) => buffer.Clear();
    }
}
