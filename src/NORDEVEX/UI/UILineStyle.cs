/*
 * Eleven line styles numbered implicitly, from Default at 0 to ScalingDescriptionBlock at 10.
 * Appending new members leaves the existing values unchanged.
 */
using FlexFramework.Excel;

namespace NORDEVEX.UI
{
    public enum UILineStyle
    {
        Default,
        Title,
        Subtitle,
        Description,
        Spacer,
        ScalingDescription,
        Custom,
        RequirementUnlock,
        StartingWeaponLock,
        RequirementUnlockDescription,
        ScalingDescriptionBlock,
    }
}
