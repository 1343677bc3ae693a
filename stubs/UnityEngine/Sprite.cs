// Stand-in for UnityEngine.Sprite: a 2D image's region of a texture.
namespace UnityEngine
{
    public class Sprite : Object
    {
        [SerializeField] private Texture2D _texture;
        [SerializeField] private Rect _rect;

        private Sprite()
        {
        }

        public Texture2D texture => _texture;

        public Rect rect => _rect;

        /// <summary>The engine's way to make a sprite from a texture; the start makes its blank art with it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { _texture = texture, _rect = rect };
    }
}
