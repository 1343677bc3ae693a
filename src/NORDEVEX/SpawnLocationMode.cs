namespace NORDEVEX
{
    /// <summary>
    /// Where AutoSpawnManager places an enemy. Edge is the short name of MapEdge and shares its
    /// value, so elites and bosses configured with Edge spawn at the map edge.
    /// </summary>
    public enum SpawnLocationMode
    {
        AroundHero = 0,
        MapEdge = 1,
        Edge = MapEdge,
        AroundHero_MapEdge = 2,
        AroundPreviousPoint = 3,
        MapScatter = 4
    }
}
