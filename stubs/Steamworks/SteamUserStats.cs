// Stand-in for Steamworks.SteamUserStats (Steamworks.NET): the user's achievements and stats, kept in memory.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> _achieved = new HashSet<string>();

        static SteamUserStats() => EngineLoop.Resetting += () => _achieved.Clear();

        /// <summary>Asks for the user's stats; they arrive as a UserStatsReceived_t callback once the frame's scripts have run.</summary>
        public static bool RequestCurrentStats()
        {
            CallbackDispatcher.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = _achieved.Contains(name);
            return true;
        }

        public static bool SetAchievement(string name)
        {
            _achieved.Add(name);
            return true;
        }

        /// <summary>Sends what was set to the Steam server: here it is already kept.</summary>
        public static bool StoreStats() => true;

        /// <summary>Clears the stats; with <paramref name="achievementsToo"/> the achievements as well.</summary>
        public static bool ResetAllStats(bool achievementsToo)
        {
            if (achievementsToo)
            {
                _achieved.Clear();
            }
            return true;
        }
    }
}
