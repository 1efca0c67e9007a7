/*
 * Exchanges one player's physics state through Photon serialization and reconciles it on receipt.
 * The writer sends frame, input id, position, velocity and move direction. For the local player
 * these are its live values with id 0. For a remote player they come from the history entry after
 * the newest input received from it. When a packet arrives while the game runs, the player is
 * restored to that frame from history, overwritten with the received values, and replayed through
 * PhysicsController.ClientRewind with GameStateManager.isSimulation set. Reset sets the id and
 * frame thresholds that filter out stale packets.
 */
using UnityEngine;

public class PlayerNetwork : MonoBehaviour, IPunObservable
{
    public Player player;
    public PhotonView photonView;
    public PlayerNetworkInputs networkInputs;
    public bool isMyPlayer = false;
    
    public float maxAllowedDistance = 1f;
    
    private Vector3 receivedPosition = Vector3.zero;
    private Vector2 receivedVelocity = Vector2.zero;
    
    private int receivedGameFrame;
    private Player.MoveDirection receivedMoveDirection;
    private float receivedRotationY;
    
    private int receivedId;
    /// <summary>
    /// Lowest input id accepted for the local player's corrections; moves past each accepted id.
    /// </summary>
    private int waitingForInputId; 
    /// <summary>
    /// Newest frame applied for a remote player; frames equal or older are dropped.
    /// </summary>
    private int lastReceivedGameFrame;
    /// <summary>
    /// Input id last sent for a remote player, so each input's result is sent once.
    /// </summary>
    private int lastSentId;

    private int debugLastReceivedFrame;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    /// <summary>
    /// For example, Reset(5) accepts corrections with id 6 or higher and treats id 5 as already
    /// sent.
    /// </summary>
    public void Reset(int inputId = 0)
    {
        waitingForInputId = inputId + 1;
        lastReceivedGameFrame = 0;
        lastSentId = inputId;

        debugLastReceivedFrame = inputId;
    }

    #region Photon Messages

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // A disabled component neither sends nor applies state.
        if (enabled)
        {
            //send
            if (stream.isWriting && GameStateManager.IsRunning)
            {
                if (isMyPlayer)
                {
                    stream.SendNext(GameStateManager.frame);
                    // Live local state carries input id 0.
                    stream.SendNext(0); //id
                    stream.SendNext(player.physicsTransform.position.ToVector2());
                    stream.SendNext(player.velocity);
                    stream.SendNext((byte) player.currentMoveDirection);
                }
                else
                {
                    // Sends only when a newer input id has arrived and its frame is still in the
                    // history table.
                    if (lastSentId != networkInputs.lastReceivedInputId)
                    {
                        if (player.historyTable.IsExist(networkInputs.lastReceivedGameFrame))
                        {
                            lastSentId = networkInputs.lastReceivedInputId;

                            stream.SendNext(networkInputs.lastReceivedGameFrame);
                            stream.SendNext(networkInputs.lastReceivedInputId);
                            // Position and velocity come from the history entry one frame after
                            // the last received input frame.
                            stream.SendNext(player
                                .historyTable.Get<Vector3>("position", networkInputs.lastReceivedGameFrame + 1)
                                .ToVector2());
                            stream.SendNext(player.historyTable.Get<Vector2>("velocity",
                                networkInputs.lastReceivedGameFrame + 1));
                            stream.SendNext((byte) player.currentMoveDirection);
                        }
                    }
                }
            }

            //received
            if (stream.isReading)
            {
                // Reads must follow the write order: frame, id, Vector2 position, velocity, then
                // direction as a byte. The values are read even when the game is not running, but
                // applied only while it runs.
                receivedGameFrame = (int)stream.ReceiveNext();
                receivedId = (int) stream.ReceiveNext();
                receivedPosition = Functions.ToVector3((Vector2) stream.ReceiveNext());
                receivedVelocity = (Vector2) stream.ReceiveNext();
                receivedMoveDirection = (Player.MoveDirection) (byte) stream.ReceiveNext();

                if (GameStateManager.IsRunning)
                {
                    if (isMyPlayer)
                    {
                        // Corrections older than the awaited input id are dropped. For example,
                        // while waiting for 6, id 5 is ignored; id 7 is applied, and 8 is awaited
                        // next.
                        if (receivedId >= waitingForInputId)
                        {
                            if (player.historyTable.IsExist(receivedGameFrame))
                            {
                                Vector3 pos = player.historyTable.Get<Vector3>("position", receivedGameFrame);

                                // A gap of 0.7 units or more is only logged; the correction is
                                // applied either way.
                                if (Vector3.Distance(pos, receivedPosition) >= 0.7)
                                {
                                    Debug.LogWarning($"Received correction {gameObject.name} rF:{receivedGameFrame} cF:{GameStateManager.frame} posDif:{Vector3.Distance(pos, receivedPosition)} lastRFrame:{debugLastReceivedFrame} ping:{PhotonNetwork.GetPing()}");
                                }
                            }
                            
                            waitingForInputId = receivedId + 1;

                            // Marks the rewind as re-simulation, which also redirects RPC targets
                            // in PhotonController.GetPhotonTarget.
                            GameStateManager.isSimulation = true;

                            // History at the received frame is restored first, then position and
                            // velocity are overwritten with the received values before the replay.
                            player.LoadDataFromHistory(receivedGameFrame);

                            player.physicsTransform.position = receivedPosition;
                            player.velocity = receivedVelocity;

                            PhysicsController.Instance.ClientRewind(player, receivedGameFrame, true);

                            debugLastReceivedFrame = receivedGameFrame;
                        }
                        else
                        {
                            Debug.LogWarning(
                                $"network.receive.inputID:{receivedId} waiting for:{waitingForInputId} receivedGameFrame:{receivedGameFrame} ignoring it");
                        }
                    }
                    else
                    {
                        // A remote player uses only frames newer than the last one applied, so
                        // out-of-order packets cannot roll it back.
                        if (receivedGameFrame > lastReceivedGameFrame)
                        {
                            if (player.historyTable.IsExist(receivedGameFrame))
                            {
                                Vector3 pos = player.historyTable.Get<Vector3>("position", receivedGameFrame);

                                if (Vector3.Distance(pos, receivedPosition) >= 0.7)
                                {
                                    Debug.LogWarning(
                                        $"Received correction {gameObject.name} rF:{receivedGameFrame} cF:{GameStateManager.frame} posDif:{Vector3.Distance(pos, receivedPosition)} lastRFrame:{debugLastReceivedFrame} ping:{PhotonNetwork.GetPing()}");
                                }
                            }

                            lastReceivedGameFrame = receivedGameFrame;

                            GameStateManager.isSimulation = true;

                            player.LoadDataFromHistory(receivedGameFrame);
                            // The remote player also takes its move direction from the packet; the
                            // local-player branch keeps its own.
                            player.currentMoveDirection = receivedMoveDirection;
                            player.physicsTransform.position = receivedPosition;
                            player.velocity = receivedVelocity;
                        

                            PhysicsController.Instance.ClientRewind(player, receivedGameFrame, false);

                        }
                        else
                        {
                            Debug.LogWarning(
                                $"Released received data - master player to client, f:{receivedGameFrame} lastF:{lastReceivedGameFrame}");
                        }
                    }
                }
            }
        }
    }

    #endregion
}
