/*
 * Holds game-state flags as statics and raises events only when a value actually changes. Handlers
 * run before the new value is stored, so during the callback the property still returns the old
 * value. Setting IsGameEnded to true reports a GameEnd state change, and OnGameEnd then raises
 * GameEnd with the winner details. frameInProcess and Time give gameplay code one shared frame
 * counter and clock.
 */
using System;
using UnityEngine;

public class GameStateManager : Singleton<GameStateManager>
{

    private static bool _isRunning;
    private static bool _isGameEnded;
    private static bool _isConnected;

    /// <summary>
    /// Each event starts with an empty handler, so raising it with no subscribers does not throw.
    /// </summary>
    public static event GameState.RunningStateChanged RunningStateChanged = delegate { };
    public static event EventHandler<GameState.GameEndEventArgs> GameEnd = delegate { };
    public static event EventHandler<GameState.StateEventArgs> GameStateChanged = delegate { };

    public static bool IsInGame { get; set; }

    public static bool IsConnected {
        get { return _isConnected; }
        set { _isConnected = value; }
    }

    public static bool IsRunning {
        get { return _isRunning; }
        set {
            if(_isRunning != value) {
                RunningStateChanged(value);
                _isRunning = value;
            }
        }
    }

    public static bool IsGameEnded {
        get { return _isGameEnded; }
        set {
            if(_isGameEnded != value) {
                if(value) {
                    // Only the change from false to true is announced; Disconnected reflects
                    // IsConnected at that moment.
                    GameStateChanged(null, new GameState.StateEventArgs() {
                        Type = GameState.Types.GameEnd,
                        Disconnected = !IsConnected
                    });
                }
                _isGameEnded = value;
            }
        }
    }

    public static bool isSimulation { get; set; }
    public static int frame { get; set; }
    public static int simulatedFrame { get; set; }
    public static int frameInProcess {
        get { if(isSimulation)
                return simulatedFrame;
            else
                return frame;
        }
    }

    public static float Time { get; set; }
    
    public static string PrintInfo() {

        if(Singleton<GameSettings>.Instance.DEBUG)
            return " sim:" + isSimulation + " frame:" + frameInProcess;
        else
            return String.Empty;
    }

    public void OnGameEnd(int winnerPhotonId, bool isLocalPlayerWinner) {
        // If the game had already ended, this assignment raises nothing, but GameEnd below still
        // fires again.
        IsGameEnded = true;

        GameEnd(this, new GameState.GameEndEventArgs() {
            WinnerPhotonId = winnerPhotonId,
            IsLocalPlayerWinner = isLocalPlayerWinner
        });        
    }
 

    public void OnShowingAfterscreen(bool disconnected) {
        // Unlike IsGameEnded, this raises on every call with no change check.
        GameStateChanged(this, new GameState.StateEventArgs() {
            Type = GameState.Types.ShowingAfterscreen,
            Disconnected = disconnected
        });
    }
}
