// Stand-in for MoreMountains.Feedbacks.MMF_Player (Feel): the newer feedback player, played like MMFeedbacks.
namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MMFeedbacks
    {
        /// <summary>Drops the feedbacks that were destroyed since the player was set up.</summary>
        public void RefreshCache() => Feedbacks.RemoveAll(feedback => !feedback);
    }
}
