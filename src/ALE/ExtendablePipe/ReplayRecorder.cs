/*
 * Writes a replay file under Constants.replaysFolder, named by the local time to the second. The
 * file starts with the saved world as a 4-byte length plus its bytes. Each update call then
 * appends a raw PlayerDataList block, a 4-byte action count and each action as 80 raw bytes. The
 * buffer and unboxed scratch arrays only ever grow.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ReplayRecorder : IDisposable
{
    private FileStream outputFile;
    private PlayerDataList[] playerDataList = new PlayerDataList[1];
    private InputAction[] unboxed = new InputAction[256];
    private byte[] buffer = new byte[10 * 1024 * 2];

    public ReplayRecorder(World world)
    {
        Directory.CreateDirectory(Constants.replaysFolder);
        var dateTime = DateTime.Now;
        string fileName = dateTime.ToString("yyyy-MM-dd_HH-mm-ss") + ".bin";
        outputFile = File.OpenWrite(Path.Join(Constants.replaysFolder, fileName));
        var worldSavedData = world.save();
        outputFile.Write(BitConverter.GetBytes(worldSavedData.Length));
        outputFile.Write(worldSavedData);
    }

    public unsafe void update(World world, List<BoxStruct<InputAction>> inputActions)
    {
        // One growing buffer serves both the player block and the action block.
        if (buffer.Length < sizeof(PlayerDataList)) buffer = new byte[sizeof(PlayerDataList)];
        playerDataList[0] = world.data.players;
        fixed (PlayerDataList* srcPlayerDataList = playerDataList)
        fixed (byte* dstBuffer = buffer)
        {
            NativeFuncs.memcpy((IntPtr)dstBuffer, (IntPtr)srcPlayerDataList, sizeof(PlayerDataList));
        }
        outputFile.Write(buffer, 0, sizeof(PlayerDataList));

        outputFile.Write(BitConverter.GetBytes(inputActions.Count));

        if (unboxed.Length < inputActions.Count) unboxed = new InputAction[inputActions.Count];
        if (buffer.Length < inputActions.Count * 80) buffer = new byte[inputActions.Count * 80];

        // The boxed actions are copied into a contiguous struct array so that a single memcpy can
        // serialize them all.
        for (int i = 0; i < inputActions.Count; i++)
        {
            unboxed[i] = inputActions[i].v;
        }

        fixed (InputAction* srcActions = unboxed)
        fixed (byte* dstBuffer = buffer)
        {
            // Each action takes exactly 80 bytes, so three actions copy 240 bytes from unboxed
            // into buffer.
            NativeFuncs.memcpy((IntPtr)dstBuffer, (IntPtr)srcActions, inputActions.Count * 80);
        }

        outputFile.Write(buffer, 0, inputActions.Count * 80);
    }

    public void Dispose()
    {
        outputFile.Dispose();
    }
}
