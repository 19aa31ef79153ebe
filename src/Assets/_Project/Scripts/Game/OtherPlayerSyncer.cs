using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mirrors every other online player in the world as an OtherPlayerBehaviour instance under liveListObject.
/// Instances are matched by player id rather than by slot index.
/// </summary>
public class OtherPlayerSyncer
{
    World world;

    // Matched by player id alone, independent of which slot a player is in.
    List<LivePlayer> livePlayers;

    struct LivePlayer
    {
        public NetUid playerId;
        public OtherPlayerBehaviour playerGameObject;
    }

    public bool showOtherPlayers = true;

    OtherPlayerBehaviour otherPlayerPrefab;

    public OtherPlayerSyncer(World world)
    {
        this.world = world;
        livePlayers = new List<LivePlayer>();
        otherPlayerPrefab = Resources.Load<OtherPlayerBehaviour>("OtherPlayer");
        SUtil.ReleaseAssert(otherPlayerPrefab != null);
    }

    public void sync()
    {
        // Empty slots, the local player and offline players get no instance.
        for (int playerIndex = 0; playerIndex < Constants.MAX_PLAYER_COUNT; playerIndex++)
        {
            PlayerData playerData = world.data.players.get(playerIndex);
            if (playerData.id.Equals(NetUid.Empty)) continue;
            if (playerData.id.Equals(PiperMain.p.game.playerId)) continue; // skip our own player
            if (!PiperMain.p.game.networkManager.isPlayerOnline(playerData.id)) continue;
            // Find the instance for this player, or create one
            int existingIndex = -1;
            for (int i = 0; i < livePlayers.Count; i++)
            {
                LivePlayer otherPlayer = livePlayers[i];
                if (otherPlayer.playerId.Equals(playerData.id))
                {
                    existingIndex = i;
                    break;
                }
            }
            if (existingIndex == -1)
            {
                // The index the new entry will have once appended.
                existingIndex = livePlayers.Count;
                livePlayers.Add(new LivePlayer
                {
                    playerId = playerData.id,
                    playerGameObject = GameObject.Instantiate(otherPlayerPrefab, PiperMain.p.game.liveListObject.transform),
                });
            }
            // LivePlayer is a struct, but playerGameObject is a reference, so the call reaches the
            // stored instance.
            livePlayers[existingIndex].playerGameObject.UpdatePlayerData(playerData);
        }

        // Clean up LivePlayers that left or went offline, and their instances
        for (int i = 0; i < livePlayers.Count;)
        {
            LivePlayer player = livePlayers[i];
            bool found = false;
            for (int playerIndex = 0; playerIndex < Constants.MAX_PLAYER_COUNT; playerIndex++)
            {
                // Searches all slots by id, so a player who changes slot keeps the same instance.
                if (world.data.players.get(playerIndex).id.Equals(player.playerId))
                {
                    found = true;
                    break;
                }
            }
            if (!found || !PiperMain.p.game.networkManager.isPlayerOnline(player.playerId))
            {
                GameObject.Destroy(player.playerGameObject.gameObject);
                livePlayers.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
    }
}
