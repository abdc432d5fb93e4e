/*
 * Sets a Steam stat named by type to 1 and stores it, returning without change if Steam is not
 * initialized, current stats cannot be requested, or the stat is already nonzero.
 */
using UnityEngine;

namespace DRAVOVIA
{
    public class Trophy
    {
        public static void Unlock(string type)
        {
            if(SteamManager.Initialized == false)
            {
                Debug.Log("!SteamManager.Initialized");
                return;
            }

            bool result = Steamworks.SteamUserStats.RequestCurrentStats();
            if (result == false)
            {
                Debug.Log("!SteamUserStats.RequestCurrentStats()");
                return;
            }

            int stat;
            Steamworks.SteamUserStats.GetStat(type, out stat);
            if(stat != 0)
            {
                return;
            }

            Debug.Log("unlock " + type);

            Steamworks.SteamUserStats.SetStat(type, 1);
            Steamworks.SteamUserStats.StoreStats();


        }
    }
}
