// Stand-in for SteamManager (Steamworks.NET): the Steam client's sign-in, which never succeeds here: there is no Steam client.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>False: nothing signs in to Steam.</summary>
    public static bool Initialized => false;

    /// <summary>The signed-in Steam user: empty, as no one is signed in.</summary>
    public static string GetUser() => "";

    public bool CheckInit() => Initialized;
}
