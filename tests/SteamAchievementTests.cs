/*
 * Checks that completing achievements without Steam changes nothing: after both the single call
 * and the list call, SteamUserStats still reports each achievement as not achieved.
 */
using Steamworks;
using Xunit;

namespace Game.Tests
{
    public class SteamAchievementTests : EngineTest
    {
        [Fact]
        public void CompletesNothingWithoutSteam()
        {
            SteamAchievement.CompleteAchievement("ACH_FIRST_RUN");
            SteamAchievement.CompleteAchievements(new System.Collections.Generic.List<string> { "ACH_BOSS" }, true);

            SteamUserStats.GetAchievement("ACH_FIRST_RUN", out bool firstRun);
            SteamUserStats.GetAchievement("ACH_BOSS", out bool boss);
            Assert.False(firstRun);
            Assert.False(boss);
        }
    }
}
