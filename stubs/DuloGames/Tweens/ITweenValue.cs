// Stand-in for DuloGames.UI.Tweens.ITweenValue: the value kind of the kit's tween runner; the game names only the namespace and runs no kit tween.
namespace DuloGames.UI.Tweens
{
    public interface ITweenValue
    {
    }
}
