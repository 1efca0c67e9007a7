/*
 * Keeps pending requests keyed by type, object id and sender id. AddRequest appends without
 * checking for duplicates, Acknowledge removes one match, and IsExist reports whether any match
 * remains.
 */
using System.Collections.Generic;

public class RequestManager
{
	public class Request
	{
		public int objectId;

		public int senderId;

		public int type;

		public Request(int type, int objectId, int senderId)
		{
			this.type = type;
			this.objectId = objectId;
			this.senderId = senderId;
		}

		public bool IsEqual(int type, int objectId, int senderId)
		{
			if (this.type == type && this.objectId == objectId && this.senderId == senderId)
			{
				return true;
			}
			return false;
		}
	}

	private List<Request> requestList = new List<Request>();

	public void AddRequest(int type, int objectId, int senderId)
	{
		Request request = new Request(type, objectId, senderId);
		requestList.Add(request);
	}

	public void Clear()
	{
		requestList.Clear();
	}

	public void Acknowledge(int type, int objectId, int senderId)
	{
		for (int i = 0; i < requestList.Count; i++)
		{
			if (requestList[i].IsEqual(type, objectId, senderId))
			{
				// Only the first match is removed, so after the same request is added twice, one
				// acknowledgement leaves IsExist true.
				requestList.RemoveAt(i);
				break;
			}
		}
	}

	public bool IsExist(int type, int objectId, int senderId)
	{
		for (int i = 0; i < requestList.Count; i++)
		{
			if (requestList[i].IsEqual(type, objectId, senderId))
			{
				return true;
			}
		}
		return false;
	}
}
