// Stand-in for UnityEngine.Graphics: runs command buffers on the graphics card; there is none, so nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
        }
    }
}
