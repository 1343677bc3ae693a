// Stand-in for Steamworks.UserStatsReceived_t (Steamworks.NET): the callback that the user's stats have arrived.
namespace Steamworks
{
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;

        public EResult m_eResult;
    }
}
