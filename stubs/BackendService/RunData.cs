// Stand-in for the run record that the game sends to its run-record server (NORDEVEX.RunData).
using System;

namespace NORDEVEX
{
    [Serializable]
    public class RunData
    {
        public string Player;
        public string Character;
        public int Difficulty;
        public bool DefeatBoss;
        public bool Win;
        public int Floor;
        public int FinalDPS;
        public int TotalDamage;
        public int GoldEarned;
        public int EnemyKilled;
        public int InventorySize;
        public string UniqueItem;
        public string StartingWeapon;
    }
}
