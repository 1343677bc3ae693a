/*
 * Interface with paired show and hide calls for perk info.
 */
namespace NORDEVEX.UI
{
    public interface IUICharacterClassPreviewInfo
    {
        void ShowInforPerk();
        void HideInforPerk();
    }
}
