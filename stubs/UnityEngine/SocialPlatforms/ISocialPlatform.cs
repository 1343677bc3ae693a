// Stand-in for UnityEngine.SocialPlatforms.ISocialPlatform: src/ names the namespace in a using and calls no member, so it has none.
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
    }
}
