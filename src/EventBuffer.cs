using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Non-master clients queue events; the queue is replayed at the end of every frame.
/// </summary>
public class EventBuffer : MonoBehaviour
{
	private struct EventBufferObject
	{
		public byte eventCode;

		public object content;

		public int senderID;

		public EventBufferObject(byte eventCode, object content, int senderID)
		{
			this.eventCode = eventCode;
			this.content = content;
			this.senderID = senderID;
		}
	}

	public delegate void EventCallback(byte eventCode, object content, int senderId);

	private List<EventBufferObject> eventBuffer = new List<EventBufferObject>();

	private Coroutine checkCoroutine;

	public static EventCallback OnEventCall;

	private void Awake()
	{
		print("Register event buffer");
		PhotonNetwork.OnEventCall += DistributeEvents;
		checkCoroutine = StartCoroutine(IE_CheckEventBuffer());
	}

	private void OnDestroy()
	{
		PhotonNetwork.OnEventCall -= DistributeEvents;
		StopCoroutine(checkCoroutine);
		checkCoroutine = null;
	}

	/// <summary>
	/// Events are dropped, not queued, while no OnEventCall handler is registered.
	/// </summary>
	private void DistributeEvents(byte eventCode, object content, int senderID)
	{
		if (OnEventCall != null)
		{
			if (!PhotonNetwork.isMasterClient)
			{
				eventBuffer.Add(new EventBufferObject(eventCode, content, senderID));
			}
			else
			{
				OnEventCall(eventCode, content, senderID);
			}
		}
	}

	/// <summary>
	/// Replay hands each buffered event straight to OnEventCall, then empties the buffer, so each
	/// event is delivered once.
	/// </summary>
	private void ExecuteBufferedEvents()
	{
		Debug.Log("<color=yellow>Executing buffered events</color>");
		for (int i = 0; i < eventBuffer.Count; i++)
		{
			if (OnEventCall != null) OnEventCall(eventBuffer[i].eventCode, eventBuffer[i].content, eventBuffer[i].senderID);
		}
		eventBuffer.Clear();
	}

	private IEnumerator IE_CheckEventBuffer()
	{
		WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
		// The loop replays, at the end of each frame, the events buffered during it.
		while (true)
		{
			yield return wfeof;
			if (eventBuffer.Count > 0) ExecuteBufferedEvents();
		}
	}
}
