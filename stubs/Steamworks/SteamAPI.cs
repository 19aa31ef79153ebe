// Stands in for Steamworks.NET's API lifecycle, user, friends and apps (Steamworks).
// Steam is not running here: Init answers false and every query reports nothing.
using System;
using System.Text;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultInvalidParam = 8 }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamAPI
    {
        public static bool Init() => false;
        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    // Steamworks.NET's self-checks of its own build; this stand-in always matches itself.
    public static class Packsize { public static bool Test() => true; }
    public static class DllCheck { public static bool Test() => true; }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
    }

    public static class SteamFriends
    {
        public static bool SetRichPresence(string pchKey, string pchValue) => false;
        public static string GetPersonaName() => "";
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => CSteamID.Nil;
    }

    public static class SteamApps
    {
        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine)
        {
            pszCommandLine = "";
            return 0;
        }
    }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;
        public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }
        public override string ToString() => m_SteamID.ToString();
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
    }

    // Holds the handler of a Steam callback; nothing is ever dispatched since Steam never runs.
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);
        DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T> { m_Func = func };
        public void Dispose() => m_Func = null;
    }
}
