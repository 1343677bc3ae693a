// Stand-in for DOTween's enums (DG.Tweening): the loop types, the rotate mode and the shake randomness mode that src names.
namespace DG.Tweening
{
    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum RotateMode
    {
        Fast
    }

    public enum ShakeRandomnessMode
    {
        Full
    }
}
