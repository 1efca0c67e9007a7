using UnityEngine;

/// <summary>
/// Root of an arena scene (the object named "Arena"): where the players start and where the game
/// camera goes for each of them.
/// </summary>
public class Arena : MonoBehaviour {

    /// <summary>
    /// Start point of each player, by its index in GameMaster.players.
    /// </summary>
    public Transform[] playerPlaceholders;

    /// <summary>
    /// Camera point for each player index, used when the match screen opens.
    /// </summary>
    public Transform[] playerCameraZoomPoints;

    public CameraZoom CameraZoom;
}
