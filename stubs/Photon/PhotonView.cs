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
    public int viewID;

    public static PhotonView Get(Component component)
    {
        return component.GetComponent<PhotonView>();
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters);
    }

    /// <summary>
    /// Asks the owner for this view. The request goes through the server; no view allows a
    /// transfer (PUN's ownership option Fixed), so the answer only ignores it.
    /// </summary>
    public void RequestOwnership()
    {
        PhotonNetwork.RequestOwnership();
    }
}
