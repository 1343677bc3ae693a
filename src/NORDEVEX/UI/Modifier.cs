namespace NORDEVEX.UI
{
    /// <summary>
    /// The difficulty modifiers listed in the difficulty info panel ("UI_Difficulty_Data_{name}").
    /// </summary>
    public enum Modifier
    {
        EnemiesDamage = 0,
        EnemiesHealth = 1,
        EnemiesSpeed = 2,
        EnemiesAmount = 3,
        BossesDamage = 4,
        BossesHealth = 5,
        BossesSpeed = 6,
        Gold = 7,
        Experience = 8
    }
}
