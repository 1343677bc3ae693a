/*
 * Interface for a tooltip that shows generically typed items and toggles a context menu.
 */
using System;

namespace NORDEVEX.UI
{
    public interface ITooltip
    {
        /// <summary>
        /// Omitting the argument passes false for disable.
        /// </summary>
        void Hide(bool disable = false);
        void ShowTooltip<T>(Action<TooltipBuilder> configureFunc, T item);
        void EnabledContextMenu();
        void DisableContextMenu();
    }
}
