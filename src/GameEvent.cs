/*
 * Holds one scheduled match event: its kind, the Photon time when it should fire, and an arena
 * index used by lobby and rematch events.
 */
using System;
using UnityEngine;

public class GameEvent
{
    public GameEvent(Type type, double time)
    {
        this.type = type;
        this.photonTime = time;
    }

    public enum Type
    {
        ShowLobby,
        Start,
        Restart,
        Pause,
        Unpause,
        Sync,
        ShowGame,
        ShowAfterscreen,
        ShowEndGameAnimations,
        Rematch
    }

    public Type type;
    public double photonTime;

    public int arena;
}
