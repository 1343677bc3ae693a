// Stand-in for UnityEngine.Playables.PlayableDirector: src/ names the namespace in usings and calls no member, so it plays nothing and holds nothing.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
    }
}
