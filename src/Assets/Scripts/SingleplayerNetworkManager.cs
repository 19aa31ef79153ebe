/*
 * Drives the world locally with no network. Each update runs a whole number of world steps set by
 * updateRate, and each step puts the local player in the world, adds any replay actions to the
 * local ones, applies and records them, then steps the world.
 */
using System;

public class SingleplayerNetworkManager : NetworkManager {
	float updateAccumulatorTicks = 0f;
	public float updateRate = 1.0f;
	ReplayPlayer replayPlayer = null;

	public SingleplayerNetworkManager() {
        UnityEngine.Debug.Log($"starting singleplayer network manager");
	}

	public void startPlayingReplay(string path) {
		replayPlayer = new ReplayPlayer(path);
		replayPlayer.readInitialWorld(PiperMain.p.game.world);
	}

	public void stopPlayingReplay() {
		UnityEngine.Debug.Log($"stopping replay");
		replayPlayer.Dispose();
		replayPlayer = null;
	}

	public bool isPlayingReplay() {
		return replayPlayer != null;
    }

	public override void update(World world, InputActionManager inputActionManager) {
		// Fractional rates carry over in updateAccumulatorTicks: at 0.5 updates alternate between
		// 0 and 1 steps, and at 2.5 between 2 and 3. At exactly 1.0 the accumulator is not
		// touched.
		int iters = 1;
		if (updateRate != 1.0f) {
			updateAccumulatorTicks += updateRate;
			iters = (int)Math.Floor(updateAccumulatorTicks);
			updateAccumulatorTicks -= iters;
		}

		for (int i = 0; i < iters; i++) {
			PlayerData localPlayerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
			// When updatePlayerData fails, the local player is forced into slot 0.
			if (!updatePlayerData(world, localPlayerData)) {
				world.data.players.set(0, localPlayerData);
			}

			loadAllocatorStateIfNeeded(world);

			if (replayPlayer != null) {
				// When replayPlayer.update returns false, the replay is disposed and later steps
				// run without it.
				if (!replayPlayer.update(world, inputActionManager.myInputActions)) {
					stopPlayingReplay();
				}
			}

			InputActionManager.apply(world, inputActionManager.myInputActions);

			if (PiperMain.p.game.replayRecorder != null) PiperMain.p.game.replayRecorder.update(world, inputActionManager.myInputActions);

			// Clearing here means later steps in the same update apply no local actions.
			inputActionManager.myInputActions.Clear();

			world.update();
		}

		return;
	}

	public override bool isPlayerOnline(NetUid playerId) {
		if (playerId == PiperMain.p.game.playerId) return true;
		return false;
	}

	public override void Dispose() {
		if (isPlayingReplay()) {
			stopPlayingReplay();
		}
	}
}
