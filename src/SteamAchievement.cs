/*
 * Static wrappers over Steamworks user stats. When SteamManager is not initialized, each one only
 * logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteamAchievement
{
    public static void CompleteAchievement(string achievementName)
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("SteamManager not initialized");
            return;
        }
        // An achievement that is already unlocked returns early, so StoreStats is not called again
        // for it.
        Steamworks.SteamUserStats.GetAchievement(achievementName, out var achieved);
        if (achieved)
        {
            return;
        }
        Steamworks.SteamUserStats.SetAchievement(achievementName);
        Steamworks.SteamUserStats.StoreStats();
    }

    public static void ResetAchievements()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("SteamManager must be initialized before using this function.");
            return;
        }
        // Passing true resets achievements as well as stats.
        Steamworks.SteamUserStats.ResetAllStats(true);
    }

    public static void CompleteAchievements(List<string> unsyncedAchievements, bool verbose)
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("SteamManager not initialized");
            return;
        }
        // Unlike CompleteAchievement, each name is set without checking its current state.
        // StoreStats runs once after the loop, even for an empty list.
        foreach (var unsyncedAchievement in unsyncedAchievements)
        {
            var result = Steamworks.SteamUserStats.SetAchievement(unsyncedAchievement);
            if (verbose)
            {
                Debug.Log("CompleteAchievement " + unsyncedAchievement + " " + result);
            }
        }
        Steamworks.SteamUserStats.StoreStats();
    }
}
