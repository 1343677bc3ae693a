/*
 * Six forward-axis choices: the three positive axes and their negatives.
 */
#region Using Directives
#endregion
public enum FwdDirection
{
    #region Public & Internal Fields & Constants
    X_AXIS,
    Y_AXIS,
    Z_AXIS,
    MINUS_X_AXIS,
    MINUS_Y_AXIS,
    MINUS_Z_AXIS
    #endregion
}
