// Stand-in for MoreMountains.Feedbacks.MMLightShaker (Feel): a shaker of a light's settings.
namespace MoreMountains.Feedbacks
{
    public class MMLightShaker : MMShaker
    {
    }
}
