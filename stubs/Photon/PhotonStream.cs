// Stand-in for Photon PUN classic (PhotonStream, IPunObservable): plain in-process types; nothing
// leaves the machine.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The values an observed component writes (isWriting) or reads back (isReading) in
/// OnPhotonSerializeView.
/// </summary>
public class PhotonStream
{
    private readonly bool write;
    private readonly List<object> writeData;
    private readonly object[] readData;
    private int currentItem;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        if (write) writeData = new List<object>();
        else readData = incomingData ?? new object[0];
    }

    public bool isWriting {
        get { return write; }
    }

    public bool isReading {
        get { return !write; }
    }

    public void SendNext(object obj)
    {
        if (!write) {
            Debug.LogError("Error: you cannot write/send to a stream that you are reading from. Check PhotonStream.isWriting.");
            return;
        }
        writeData.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        object obj = readData[currentItem];
        currentItem++;
        return obj;
    }

    public object[] ToArray()
    {
        return write ? writeData.ToArray() : readData;
    }
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
