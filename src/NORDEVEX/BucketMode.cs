namespace NORDEVEX
{
    /// <summary>
    /// How a staple wave's bucketValue is taken from the level's power budget: power takes its
    /// share out of the budget, ratio gets its share but leaves the budget for later waves.
    /// </summary>
    public enum BucketMode
    {
        power,
        ratio
    }
}
