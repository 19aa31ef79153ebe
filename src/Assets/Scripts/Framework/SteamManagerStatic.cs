using UnityEngine;
using Steamworks;
using AOT;
using System.Text;

//
// The SteamManager provides a base implementation of Steamworks.NET on which you can build upon.
// It handles the basics of starting up and shutting down the SteamAPI for use.
//
public static class SteamManagerStatic
{
    public static void tryInitialize()
    {
        Debug.Log("SteamManagerStatic.tryInitialize()");

        // Repeat calls return here, so the hook and networking backend are set up once per init.
        if (initialized)
        {
            Debug.Log("Steam already initialized");
            return;
        }

        // Failed checks are only logged; Init is still attempted.
        if (!Packsize.Test())
        {
            Debug.Log("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
        }

        if (!DllCheck.Test())
        {
            Debug.Log("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
        }

        // On failure, initialized stays false and tryShutdown does nothing.
        initialized = SteamAPI.Init();
        if (!initialized)
        {
            Debug.Log("[Steamworks.NET] SteamAPI_Init() failed.");
            return;
        }
        
        // Set up our callback to receive warning messages from Steam.
        // You must launch with "-debug_steamapi" in the launch args to receive warnings.
        m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
        SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);

        // this enables networking backend
        NetworkingBackend.steam = new SteamNetworkingBackend();
        NetworkingBackend.steam.setup();
    }

    /// <summary>
    /// Held in a static field so the delegate stays alive while native code holds the callback.
    /// </summary>
    static SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
    public static bool initialized { get; private set; }

    public static void tryShutdown()
    {
        Debug.Log("SteamManagerStatic.tryShutdown()");
        if (initialized)
        {
            // The backend is cleaned up before SteamAPI.Shutdown.
            NetworkingBackend.steam.cleanup();
            NetworkingBackend.steam = null;
            SteamAPI.Shutdown();
            initialized = false;
        }
    }

    /// <summary>
    /// Needed so AOT builds can call this static method from native code.
    /// </summary>
    [MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
    static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }
}
