/*
 * Plays back a replay file laid out as a 4-byte length plus that many bytes of saved world,
 * followed by frames that each hold a raw PlayerDataList, a 4-byte action count and that many
 * 80-byte InputAction records. readInitialWorld must run once first to consume the world header,
 * then update is called once per frame. Every read lands in the shared tempBuffer, which read
 * grows on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ReplayPlayer : IDisposable
{
    private FileStream replayFile;
    private byte[] tempBuffer = new byte[10 * 1024 * 2];
    public PlayerDataList[] playerDataList = new PlayerDataList[1];
    public InputAction[] action = new InputAction[1];

    public ReplayPlayer(string path)
    {
        replayFile = File.OpenRead(path);
    }

    public void readInitialWorld(World world)
    {
        SUtil.ReleaseAssert(read(sizeof(int)) == sizeof(int), "");
        int worldDataLength = BitConverter.ToInt32(tempBuffer, 0);
        // Sizing the buffer exactly to the world data means world.load receives only the snapshot
        // bytes and no leftovers.
        tempBuffer = new byte[worldDataLength];
        SUtil.ReleaseAssert(read(worldDataLength) == worldDataLength, "");
        world.load(tempBuffer, false);
    }

    public unsafe bool update(World world, List<BoxStruct<InputAction>> inputActions)
    {
        int bytesRead = read(sizeof(PlayerDataList));
        // Zero bytes at a frame boundary means the file is exhausted, so playback reports false; a
        // partial frame trips the assertion below instead.
        if (bytesRead == 0) return false;

        SUtil.ReleaseAssert(bytesRead == sizeof(PlayerDataList), "");
        fixed (byte* srcBuffer = tempBuffer)
        fixed (PlayerDataList* dstPlayerDataList = playerDataList)
        {
            NativeFuncs.memcpy((IntPtr)dstPlayerDataList, (IntPtr)srcBuffer, sizeof(PlayerDataList));
        }
        // The local spectator entry is left untouched.
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            var readPlayerData = playerDataList[0].get(i);
            if (readPlayerData.id != Constants.spectatorGuid)
            {
                world.data.players.set(i, readPlayerData);
            }
        }

        SUtil.ReleaseAssert(read(sizeof(int)) == sizeof(int), "");
        int actionCount = BitConverter.ToInt32(tempBuffer, 0);
        for (int i = 0; i < actionCount; i++)
        {
            SUtil.ReleaseAssert(read(80) == 80, "");
            fixed (byte* srcBuffer = tempBuffer)
            fixed (InputAction* dstAction = action)
            {
                NativeFuncs.memcpy((IntPtr)dstAction, (IntPtr)srcBuffer, 80L);
            }
            // action[0] is the copy target for every record, and each BoxStruct receives its own
            // copy of the struct value.
            inputActions.Add(new BoxStruct<InputAction>(action[0]));
        }
        return true;
    }

    private int read(int count)
    {
        if (tempBuffer.Length < count) tempBuffer = new byte[count];
        // FileStream.Read can return fewer bytes than requested, so callers compare the result
        // against count.
        return replayFile.Read(tempBuffer, 0, count);
    }

    public void Dispose()
    {
        replayFile.Dispose();
    }
}
