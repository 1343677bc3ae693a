namespace NORDEVEX
{
    /// <summary>
    /// Builds the data of each level of a run.
    /// </summary>
    public interface IGameMaster
    {
        void Initialize();
        LevelData GenerateLevelData(int level);
    }
}
