/*
 * Records the owning player's direction changes and sends them in batches with an increasing
 * packet id on each Photon serialization. The receiving side forwards each non-empty batch to
 * `MasterRewind` and counts gaps in the ids as missing packets.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects this player's direction on each frame, stamped with that frame, and exchanges them
/// through Photon serialization so the receiving side can rewind that player from the first batched
/// frame.
/// </summary>
public class PlayerNetworkInputs : MonoBehaviour, IPunObservable
{
    public Player player;
    public PhotonView photonView;
    public bool isMine = false;
    /// <summary>
    /// Ensures that ownership is requested only once, on the first fixed step after the game starts
    /// running.
    /// </summary>
    private bool requested = false;
    private byte[] directionReceivedData;
    private int[] gameFrameReceivedData;
    public int lastReceivedGameFrame = 0;
    public int lastReceivedInputId = 0;
    public int lastSentInputId = 0;
    private int lastStreamId = 0;
    private List<int> gameFrameData = new List<int>();
    private List<byte> directionData = new List<byte>();

    private void FixedUpdate()
    {
        if (!requested && Singleton<GameMaster>.Instance.IsGameRunning && isMine)
        {
            photonView.RequestOwnership();
            requested = true;
        }
    }

    /// <summary>
    /// Setting every id to `inputId` makes the next packet, numbered `inputId + 1`, count as in
    /// sequence.
    /// </summary>
    public void Reset(int inputId = 0)
    {
        lastReceivedInputId = inputId;
        lastSentInputId = inputId;
        lastReceivedGameFrame = 0;
        gameFrameData.Clear();
        directionData.Clear();
        lastStreamId = inputId;
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (enabled)
        {
            if (stream.isWriting)
            {
                if (Singleton<GameMaster>.Instance.IsGameRunning)
                {
                    // Each write takes a new id even when the batch is empty, so the receiver's
                    // gap check stays in step.
                    lastSentInputId = lastSentInputId + 1;
                    stream.SendNext(lastSentInputId);
                    stream.SendNext(gameFrameData.ToArray());
                    stream.SendNext(directionData.ToArray());
                    // The buffers are cleared after sending, so each stamped input goes out
                    // exactly once.
                    gameFrameData.Clear();
                    directionData.Clear();
                }
            }
            if (stream.isReading)
            {
                gameFrameData.Clear();
                directionData.Clear();
                lastReceivedInputId = (int)stream.ReceiveNext();
                gameFrameReceivedData = (int[])stream.ReceiveNext();
                directionReceivedData = (byte[])stream.ReceiveNext();
                if (Singleton<GameMaster>.Instance.IsGameRunning)
                {
                    // Empty batches, and batches whose frame and direction counts differ, update
                    // the ids but trigger no rewind.
                    if (gameFrameReceivedData != null && directionReceivedData != null &&
                        gameFrameReceivedData.Length > 0 && gameFrameReceivedData.Length == directionReceivedData.Length)
                    {
                        lastReceivedGameFrame = gameFrameReceivedData[gameFrameReceivedData.Length - 1];
                        Singleton<PhysicsController>.Instance.MasterRewind(player.Id, gameFrameReceivedData, directionReceivedData);
                    }
                    // Check missing packet
                    if (lastReceivedInputId > lastStreamId + 1) 
                    {
                        Debug.LogWarning("Missing packet receivedInputID:" + lastReceivedInputId + " previousInputID:" + lastStreamId + " receivedInputTime:" + lastReceivedGameFrame);
                        PhotonController.missingPackets++;
                    }
                    lastStreamId = lastReceivedInputId;
                }
            }
        }
    }

    public void AddInputData(Player.MoveDirection changeDirection)
    {
        // Only the owning instance buffers inputs, each stamped with the frame current at the time
        // of the call.
        if (isMine)
        {
            gameFrameData.Add(GameStateManager.frame);
            directionData.Add((byte)changeDirection);
        }
    }
}
