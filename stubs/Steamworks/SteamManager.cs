// Stand-in for Steamworks.NET's SteamManager sample script, for running the game headless on .NET.

/// <summary>The Steam API is "up": the stand-in needs no Steam client.</summary>
public class SteamManager
{
    public static bool Initialized => true;
}
