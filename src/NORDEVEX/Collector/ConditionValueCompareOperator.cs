namespace NORDEVEX.Collector
{
    /// <summary>
    /// How a condition's latest value is compared with its target; Equal and GreaterThanOrEqual
    /// are other names of EQUAL and GREATER_OR_EQUAL.
    /// </summary>
    public enum ConditionValueCompareOperator
    {
        EQUAL = 0,
        GREATER_OR_EQUAL = 1,
        GREATER_THAN = 2,
        LESS_OR_EQUAL = 3,
        LESS_THAN = 4,

        Equal = EQUAL,
        GreaterThanOrEqual = GREATER_OR_EQUAL
    }
}
