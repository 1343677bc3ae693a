// Stand-in for UnityEngine.UI.Image: a UI image; keeps its sprite, colour and fill, draws nothing.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
    }
}
