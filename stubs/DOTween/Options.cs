// Stand-in for DG.Tweening.Plugins.Options: the option types that name a TweenerCore's kind of value.
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }
}
