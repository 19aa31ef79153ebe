// Stands in for Steamworks.NET's networking sockets (Steamworks): handles, structs and calls the game uses.
// Without Steam every socket call fails: invalid handles, no messages, failed results.
using System;
using System.Runtime.InteropServices;

namespace Steamworks
{
    /// <summary>
    /// Six states only, whereas Steamworks.NET's enum also has FinWait, Linger and Dead with
    /// negative values, and a Force32Bit entry.
    /// </summary>
    public enum ESteamNetworkingConnectionState
    {
        k_ESteamNetworkingConnectionState_None = 0,
        k_ESteamNetworkingConnectionState_Connecting = 1,
        k_ESteamNetworkingConnectionState_FindingRoute = 2,
        k_ESteamNetworkingConnectionState_Connected = 3,
        k_ESteamNetworkingConnectionState_ClosedByPeer = 4,
        k_ESteamNetworkingConnectionState_ProblemDetectedLocally = 5,
    }

    public static class Constants
    {
        public const int k_cbMaxSteamNetworkingSocketsMessageSizeSend = 512 * 1024;
    }

    public enum ESteamNetworkingConfigValue
    {
        k_ESteamNetworkingConfig_SendBufferSize = 9,
        k_ESteamNetworkingConfig_SendRateMin = 10,
        k_ESteamNetworkingConfig_SendRateMax = 11,
        k_ESteamNetworkingConfig_RecvBufferSize = 47,
        k_ESteamNetworkingConfig_RecvBufferMessages = 48,
    }

    public struct HSteamNetConnection : IEquatable<HSteamNetConnection>
    {
        public static readonly HSteamNetConnection Invalid = new HSteamNetConnection(0);
        public uint m_HSteamNetConnection;
        public HSteamNetConnection(uint value) { m_HSteamNetConnection = value; }
        public bool Equals(HSteamNetConnection o) => m_HSteamNetConnection == o.m_HSteamNetConnection;
        public override bool Equals(object o) => o is HSteamNetConnection h && Equals(h);
        public override int GetHashCode() => m_HSteamNetConnection.GetHashCode();
        public override string ToString() => m_HSteamNetConnection.ToString();
        public static bool operator ==(HSteamNetConnection a, HSteamNetConnection b) => a.Equals(b);
        public static bool operator !=(HSteamNetConnection a, HSteamNetConnection b) => !a.Equals(b);
    }

    public struct HSteamListenSocket : IEquatable<HSteamListenSocket>
    {
        public static readonly HSteamListenSocket Invalid = new HSteamListenSocket(0);
        public uint m_HSteamListenSocket;
        public HSteamListenSocket(uint value) { m_HSteamListenSocket = value; }
        public bool Equals(HSteamListenSocket o) => m_HSteamListenSocket == o.m_HSteamListenSocket;
        public override bool Equals(object o) => o is HSteamListenSocket h && Equals(h);
        public override int GetHashCode() => m_HSteamListenSocket.GetHashCode();
        public override string ToString() => m_HSteamListenSocket.ToString();
        public static bool operator ==(HSteamListenSocket a, HSteamListenSocket b) => a.Equals(b);
        public static bool operator !=(HSteamListenSocket a, HSteamListenSocket b) => !a.Equals(b);
    }

    public struct HSteamNetPollGroup : IEquatable<HSteamNetPollGroup>
    {
        public static readonly HSteamNetPollGroup Invalid = new HSteamNetPollGroup(0);
        public uint m_HSteamNetPollGroup;
        public HSteamNetPollGroup(uint value) { m_HSteamNetPollGroup = value; }
        public bool Equals(HSteamNetPollGroup o) => m_HSteamNetPollGroup == o.m_HSteamNetPollGroup;
        public override bool Equals(object o) => o is HSteamNetPollGroup h && Equals(h);
        public override int GetHashCode() => m_HSteamNetPollGroup.GetHashCode();
        public override string ToString() => m_HSteamNetPollGroup.ToString();
        public static bool operator ==(HSteamNetPollGroup a, HSteamNetPollGroup b) => a.Equals(b);
        public static bool operator !=(HSteamNetPollGroup a, HSteamNetPollGroup b) => !a.Equals(b);
    }

    /// <summary>
    /// Keeps only a SteamID64, whereas Steamworks.NET's identity also records its type, can hold an
    /// IP address or a generic string, and has getters this one lacks.
    /// </summary>
    public struct SteamNetworkingIdentity
    {
        ulong m_steamID64;
        public void SetSteamID(CSteamID steamID) => m_steamID64 = steamID.m_SteamID;
    }

    public struct SteamNetworkingConfigValue_t { }

    public struct SteamNetworkingIPAddr
    {
        public byte[] m_ipv6;
        public ushort m_port;

        public void Clear()
        {
            m_ipv6 = new byte[16];
            m_port = 0;
        }

        // Stored as an IPv4-mapped IPv6 address (::ffff:a.b.c.d), as Steam does.
        public void SetIPv4(uint nIP, ushort nPort)
        {
            m_ipv6 = new byte[16];
            m_ipv6[10] = m_ipv6[11] = 0xff;
            for (int i = 0; i < 4; i++) m_ipv6[12 + i] = (byte)(nIP >> (24 - 8 * i));
            m_port = nPort;
        }
    }

    /// <summary>
    /// Only two fields, whereas Steamworks.NET's connection info also carries the remote identity
    /// and address, the end reason and debug text.
    /// </summary>
    public struct SteamNetConnectionInfo_t
    {
        public HSteamListenSocket m_hListenSocket;
        public ESteamNetworkingConnectionState m_eState;
    }

    public struct SteamNetConnectionStatusChangedCallback_t
    {
        public HSteamNetConnection m_hConn;
        public SteamNetConnectionInfo_t m_info;
        public ESteamNetworkingConnectionState m_eOldState;
    }

    // A message in unmanaged memory: this header, followed by its m_cbSize bytes of data.
    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public HSteamNetConnection m_conn;
        public long m_nMessageNumber;
        public int m_nFlags;
        public long m_nUserData;
        public ushort m_idxLane;

        public static SteamNetworkingMessage_t FromIntPtr(IntPtr ptr) => Marshal.PtrToStructure<SteamNetworkingMessage_t>(ptr);

        public static void Release(IntPtr ptr)
        {
            // Frees with FreeHGlobal, so only blocks from Allocate may be passed, whereas
            // Steamworks.NET's Release hands the message to its release function inside Steam.
            if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
        }

        internal static IntPtr Allocate(int cbAllocateBuffer)
        {
            int header = Marshal.SizeOf<SteamNetworkingMessage_t>();
            IntPtr p = Marshal.AllocHGlobal(header + Math.Max(0, cbAllocateBuffer));
            Marshal.StructureToPtr(new SteamNetworkingMessage_t { m_pData = p + header, m_cbSize = cbAllocateBuffer }, p, false);
            return p;
        }
    }

    public static class SteamNetworkingUtils
    {
        public static void InitRelayNetworkAccess() { }
        /// <summary>
        /// Always false, and nothing is set, whereas Steamworks.NET reports whether Steam accepted
        /// the value.
        /// </summary>
        public static bool SetGlobalConfigValueInt32(ESteamNetworkingConfigValue eValue, int val) => false;
        public static IntPtr AllocateMessage(int cbAllocateBuffer) => SteamNetworkingMessage_t.Allocate(cbAllocateBuffer);
    }

    public static class SteamNetworkingSockets
    {
        public static HSteamListenSocket CreateListenSocketIP(ref SteamNetworkingIPAddr localAddress, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamListenSocket.Invalid;
        public static HSteamListenSocket CreateListenSocketP2P(int nLocalVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamListenSocket.Invalid;
        public static HSteamNetPollGroup CreatePollGroup() => HSteamNetPollGroup.Invalid;
        public static HSteamNetConnection ConnectByIPAddress(ref SteamNetworkingIPAddr address, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamNetConnection.Invalid;
        public static HSteamNetConnection ConnectP2P(ref SteamNetworkingIdentity identityRemote, int nRemoteVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamNetConnection.Invalid;
        public static bool CloseListenSocket(HSteamListenSocket hSocket) => false;
        public static bool DestroyPollGroup(HSteamNetPollGroup hPollGroup) => false;
        public static bool CloseConnection(HSteamNetConnection hPeer, int nReason, string pszDebug, bool bEnableLinger) => false;
        public static EResult AcceptConnection(HSteamNetConnection hConn) => EResult.k_EResultInvalidParam;
        public static bool SetConnectionPollGroup(HSteamNetConnection hConn, HSteamNetPollGroup hPollGroup) => false;
        public static EResult ConfigureConnectionLanes(HSteamNetConnection hConn, int nNumLanes, int[] pLanePriorities, ushort[] pLaneWeights) => EResult.k_EResultInvalidParam;
        /// <summary>
        /// Both receive calls always return 0 messages, whereas Steamworks.NET returns the count
        /// received, or -1 for an invalid handle.
        /// </summary>
        public static int ReceiveMessagesOnPollGroup(HSteamNetPollGroup hPollGroup, IntPtr[] ppOutMessages, int nMaxMessages) => 0;
        public static int ReceiveMessagesOnConnection(HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages) => 0;

        // Steam takes ownership of sent messages; with no connection each one fails and is freed.
        public static void SendMessages(int nMessages, IntPtr[] pMessages, long[] pOutMessageNumberOrResult)
        {
            for (int i = 0; i < nMessages; i++)
            {
                SteamNetworkingMessage_t.Release(pMessages[i]);
                if (pOutMessageNumberOrResult != null) pOutMessageNumberOrResult[i] = -(long)EResult.k_EResultInvalidParam;
            }
        }
    }
}
