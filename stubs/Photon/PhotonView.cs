// Stand-in for Photon PUN classic (PhotonView, RPCs): plain in-process types; nothing leaves the
// machine, so RPCs run on the components of this machine only.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

/// <summary>Who sent an RPC or serialized data, when (server time, seconds) and through which view.</summary>
public struct PhotonMessageInfo
{
    private readonly int timeInt;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player;
        timeInt = timestamp;
        photonView = view;
    }

    public double timestamp {
        get { return (uint) timeInt / 1000.0; }
    }

    public override string ToString()
    {
        return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
    }
}

/// <summary>Identifies a networked GameObject by viewID and sends RPCs to its components.</summary>
public class PhotonView : MonoBehaviour
{
    public int ownerId;
    public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;
    public List<Component> ObservedComponents = new List<Component>();

    [SerializeField]
    private int viewIdField;

    /// <summary>Setting the id also sets the owner: the player whose AllocateViewID made it (id / 1000).</summary>
    public int viewID {
        get { return viewIdField; }
        set {
            ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
            viewIdField = value;
        }
    }

    public PhotonPlayer owner {
        get { return PhotonPlayer.Find(ownerId); }
    }

    public bool isOwnerActive {
        get { return ownerId != 0 && owner != null; }
    }

    public bool isMine {
        get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
    }

    public static PhotonView Get(Component component)
    {
        return component.GetComponent<PhotonView>();
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters);
    }

    /// <summary>
    /// Asks the owner for this view. The request goes through the server to every client; on this
    /// machine it is handled as PUN does after the answer: Fixed ignores it, Takeover moves the
    /// view to this player (OnOwnershipTransfered), Request asks the owner (OnOwnershipRequest)
    /// when the owner is this client.
    /// </summary>
    public void RequestOwnership()
    {
        PhotonNetwork.RequestOwnership(this, ownerId);
    }

    public override string ToString()
    {
        return string.Format("View ({0}) {1}", viewID, this != null ? gameObject.name : "GO==null");
    }
}
