// Stand-in for UnityEngine.Rendering.RenderTargetIdentifier: names a render target by texture or by temporary id.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        private readonly int _nameID;
        private readonly Texture _texture;

        public RenderTargetIdentifier(int nameID)
        {
            _nameID = nameID;
            _texture = null;
        }

        public RenderTargetIdentifier(Texture texture)
        {
            _nameID = 0;
            _texture = texture;
        }

        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);

        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);
    }
}
