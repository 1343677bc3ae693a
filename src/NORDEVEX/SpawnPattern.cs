namespace NORDEVEX
{
    /// <summary>
    /// How SpawnPropManager scatters a prop entry: on the noise-driven grid, or as physics props.
    /// </summary>
    public enum SpawnPattern
    {
        Perlin,
        Physics
    }
}
