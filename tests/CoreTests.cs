/*
 * Unit tests for two pieces of game state: RequestManager's count of pending requests keyed by
 * three numbers, and GameStateManager's static events for the running flag and the end of a game.
 * The GameStateManager tests call World.Reset first and unhook their handlers in finally blocks,
 * because these events and flags are static and would otherwise carry over into later tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RequestManagerTests {

    [Fact]
    public void RequestsAreKeptUntilEachIsAcknowledged() {
        RequestManager requests = new RequestManager();
        requests.AddRequest(1, 10, 2);
        requests.AddRequest(1, 10, 2);

        // Same first two numbers but a different third: the request added twice is expected to
        // stay pending.
        requests.Acknowledge(1, 10, 3);
        Assert.True(requests.IsExist(1, 10, 2));

        // Two identical adds need two matching acknowledgements; the first leaves the request
        // pending and only the second clears it.
        requests.Acknowledge(1, 10, 2);
        Assert.True(requests.IsExist(1, 10, 2));
        requests.Acknowledge(1, 10, 2);
        Assert.False(requests.IsExist(1, 10, 2));
    }
}

public class GameStateManagerTests {

    [Fact]
    public void RunningStateChangesAreAnnouncedBeforeTheyTakeEffect() {
        World.Reset();
        List<string> seen = new List<string>();
        // Records the event argument next to the value IsRunning has while the handler runs, so
        // "True/False" means the event fired before the flag changed.
        GameState.RunningStateChanged handler = running => seen.Add(running + "/" + GameStateManager.IsRunning);
        GameStateManager.RunningStateChanged += handler;
        try {
            GameStateManager.IsRunning = true;
            // Setting true a second time is expected to raise nothing, so three assignments give
            // two entries.
            GameStateManager.IsRunning = true;
            GameStateManager.IsRunning = false;
        } finally {
            GameStateManager.RunningStateChanged -= handler;
        }
        Assert.Equal(new[] { "True/False", "False/True" }, seen);
    }

    [Fact]
    public void GameEndStateIsAnnouncedOnce_TheWinnerOnEachCall_ThenTheConnectionState() {
        World.Reset();
        GameStateManager manager = new GameObject("State").AddComponent<GameStateManager>();
        List<string> seen = new List<string>();
        System.EventHandler<GameState.StateEventArgs> stateHandler = (s, e) => seen.Add(e.Type + ":" + e.Disconnected);
        System.EventHandler<GameState.GameEndEventArgs> endHandler = (s, e) => seen.Add("winner " + e.WinnerPhotonId + ":" + e.IsLocalPlayerWinner);
        GameStateManager.GameStateChanged += stateHandler;
        GameStateManager.GameEnd += endHandler;
        try {
            manager.OnGameEnd(2, false);
            manager.OnGameEnd(2, false);
            manager.OnShowingAfterscreen(true);
        } finally {
            GameStateManager.GameStateChanged -= stateHandler;
            GameStateManager.GameEnd -= endHandler;
            // IsGameEnded is static; clearing it keeps later tests from starting in the ended
            // state.
            GameStateManager.IsGameEnded = false;
        }
        Assert.Equal(new[] { "GameEnd:True", "winner 2:False", "winner 2:False", "ShowingAfterscreen:True" }, seen);
    }
}
