/*
 * Two reasons for resetting session condition data: NewFloor at 0 and NewRun at 1.
 */
namespace NORDEVEX.Collector
{
    public enum ResetSessionConditionDataReason
    {
        NewFloor,
        NewRun
    }
}
