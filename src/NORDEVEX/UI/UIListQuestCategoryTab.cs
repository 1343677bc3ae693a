/*
 * A tab list whose tabs are identified by UIQuestCategory values.
 */
namespace NORDEVEX.UI
{
    public class UIListQuestCategoryTab : UIListTab<UIQuestCategory>
    {
    }
}
