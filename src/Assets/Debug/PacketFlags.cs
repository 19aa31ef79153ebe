using System;

// How a message is sent, with the values of Steam's k_nSteamNetworkingSend_* flags (written into the message as they are).
[Flags]
public enum PacketFlags {
    Unreliable = 0,
    NoNagle = 1,
    Reliable = 8,
}
