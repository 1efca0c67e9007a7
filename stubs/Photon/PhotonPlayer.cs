// Stand-in for Photon PUN classic (PhotonPlayer): plain in-process types; nothing leaves the machine.
using ExitGames.Client.Photon;

/// <summary>A player in the room: the local one or a remote one the stand-in's server announced.</summary>
public class PhotonPlayer
{
    public readonly bool IsLocal;

    public int ID { get; private set; }
    public string NickName { get; set; }
    public string UserId { get; set; }
    public Hashtable CustomProperties { get; set; }

    public bool IsMasterClient {
        get { return PhotonNetwork.masterClientId == ID; }
    }

    internal PhotonPlayer(bool isLocal, int actorID, string nickName)
    {
        IsLocal = isLocal;
        ID = actorID;
        NickName = nickName;
        CustomProperties = new Hashtable();
    }

    internal void ChangeLocalID(int newID)
    {
        ID = newID;
    }

    /// <summary>
    /// Merges the string-keyed entries into CustomProperties (a null value removes its key) and
    /// raises OnPhotonPlayerPropertiesChanged(object[] { player, changedProps }), as PUN does.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        Hashtable changed = InternalCacheProperties(propertiesToSet);
        PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", this, changed);
    }

    internal Hashtable InternalCacheProperties(Hashtable properties)
    {
        Hashtable changed = new Hashtable();
        foreach (var pair in properties) {
            if (!(pair.Key is string)) continue;
            changed[pair.Key] = pair.Value;
            if (pair.Value == null) CustomProperties.Remove(pair.Key);
            else CustomProperties[pair.Key] = pair.Value;
        }
        return changed;
    }
}
