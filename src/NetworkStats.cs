/*
 * Samples the Photon ping every 0.1 s of fixed time while Run is active, and reports the average
 * and the peak of those samples. Stop pauses sampling without clearing it, and Reset clears the
 * samples and SynchronizationCount.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetworkStats : MonoBehaviour
{
	public int SynchronizationCount;

	private List<int> pingList = new List<int>();

	private bool isRunning;

	private float time;

	private void FixedUpdate()
	{
		// time starts at 0, so nothing is sampled until Run sets it.
		if (isRunning && time > 0f)
		{
			time -= Time.fixedDeltaTime;
			if (time <= 0f)
			{
				time = 0.1f;
				pingList.Add(PhotonNetwork.GetPing());
			}
		}
	}

	public void Run()
	{
		isRunning = true;
		time = 0.1f;
	}

	public void Stop()
	{
		isRunning = false;
	}

	public void Reset()
	{
		if (pingList != null)
		{
			pingList.Clear();
		}
		SynchronizationCount = 0;
	}

	public int GetAveragePing()
	{
		int avg = 0;
		for (int i = 0; i < pingList.Count; i++)
		{
			avg += pingList[i];
		}
		if (pingList.Count > 0)
		{
			// Integer division truncates: samples of 30 and 31 give 61 / 2 = 30.
			return avg / pingList.Count;
		}
		return 0;
	}

	public int GetHighestPing()
	{
		int h = 0;
		for (int i = 0; i < pingList.Count; i++)
		{
			if (pingList[i] > h)
			{
				h = pingList[i];
			}
		}
		return h;
	}

	public bool IsAnyData()
	{
		return pingList.Count > 0;
	}

	public void PrintStats()
	{
		print("Network stats - avgPing:" + GetAveragePing() + " highestPing:" + GetHighestPing() + " syncCount:" + SynchronizationCount);
	}
}
