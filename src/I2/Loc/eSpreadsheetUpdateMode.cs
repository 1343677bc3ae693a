/*
 * Four spreadsheet update modes, with None at 0 as the default.
 */
namespace I2.Loc
{
    #region Enums
    public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms };
    #endregion
}
