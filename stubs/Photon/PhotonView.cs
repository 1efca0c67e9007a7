// Stand-in for Photon PUN classic (PhotonView, RPCs): plain in-process types; nothing leaves the
// machine, so RPCs run on the components of this machine only.
using System;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    All,
    MasterClient,
    AllBuffered,
    AllViaServer,
    AllBufferedViaServer
}

public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

/// <summary>PUN's details of an RPC or serialized data (who sent it, when); the scripts read none of them.</summary>
public struct PhotonMessageInfo
{
    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
    }
}

/// <summary>Identifies a networked GameObject by viewID and sends RPCs to its components.</summary>
public class PhotonView : MonoBehaviour
{
    public int ownerId;
    public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;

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
}
