/*
 * Holds the network configuration and picks the server with the lowest ping. Awake copies the
 * inspector fields into static fields that other code reads. Start then either marks the server
 * available at once or waits for the DatabaseHandler server list. That callback starts a ping
 * coroutine, which measures each listed server for about a second, stores the best address, region
 * and index in the statics, and raises PingServersDone with the result. IS_SERVER_AVAILABLE stays
 * false until Start or a successful ping test sets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkSettings : MonoBehaviour
{
	/// <summary>
	/// Payload of PingServersDone; when no server qualifies, IsAvailable is false and both strings
	/// are empty.
	/// </summary>
	public class PingServerEventArgs : EventArgs
	{
		public bool IsAvailable { get; set; }

		public string ServerAddress { get; set; }

		public string Region { get; set; }
	}

	[Tooltip("Automaticaly set host type and server ip from online settings")]
	[SerializeField]
	private bool _autoServerSettings;

	[SerializeField]
	private string _photonVersion;

	[SerializeField]
	private byte _maxPlayers;

	[Tooltip("Set host type to self hosted and set game logic on 1 server 2 clients")]
	[SerializeField]
	private bool _customServer;

	[Range(0f, 60f)]
	[SerializeField]
	private int _sendRate;

	[Tooltip("Runs app as server without UI")]
	[SerializeField]
	private bool _isServer;

	[Tooltip("Emulating self hosted server, but server will run via cloud")]
	[SerializeField]
	private bool _cloudServerEmul;

	public static string PHOTON_VERSION;

	public static bool CUSTOM_SERVER;

	public static byte MAX_PLAYERS;

	public static bool IS_SERVER;

	public static bool CLOUD_SERVER_EMUL;

	public static string ROOM_ID;

	public static string BEST_REGION_SERVER_ADDRESS;

	public static string BEST_REGION;

	public static bool IS_SERVER_AVAILABLE;

	public static bool AUTO_SERVER_SETTINGS;

	public static int BEST_REGION_INDEX;

	public static int SEND_RATE;

	public static bool OFFLINE_MODE;

	/// <summary>
	/// True only when auto settings and custom server are on and both server mode and cloud
	/// emulation are off; for example, turning on _cloudServerEmul alone makes it false, so Start
	/// skips the ping test.
	/// </summary>
	public static bool CanPingServer => AUTO_SERVER_SETTINGS && !IS_SERVER && CUSTOM_SERVER && !CLOUD_SERVER_EMUL;

	/// <summary>
	/// Starting with an empty handler lets the coroutines raise the event without a null check,
	/// even when nothing has subscribed.
	/// </summary>
	public static event EventHandler<PingServerEventArgs> PingServersDone = delegate
	{
	};

	/// <summary>
	/// Start reads these statics through CanPingServer, and Unity runs Awake before Start on the
	/// same object. Each run resets the chosen-server statics to empty and index 0, so a previous
	/// result is discarded.
	/// </summary>
	private void Awake()
	{
		IS_SERVER_AVAILABLE = false;
		PHOTON_VERSION = _photonVersion;
		IS_SERVER = _isServer;
		CLOUD_SERVER_EMUL = _cloudServerEmul;
		MAX_PLAYERS = _maxPlayers;
		CUSTOM_SERVER = _customServer;
		AUTO_SERVER_SETTINGS = _autoServerSettings;
		BEST_REGION_SERVER_ADDRESS = string.Empty;
		BEST_REGION = string.Empty;
		BEST_REGION_INDEX = 0;
		SEND_RATE = _sendRate;
		OFFLINE_MODE = false;
	}

	private void Start()
	{
		if (CanPingServer)
		{
			Singleton<DatabaseHandler>.Instance.OnServerDone += DatabaseHandler_OnServerDone;
		}
		else
		{
			// Without a ping test nothing else sets the flag, so it is raised here.
			IS_SERVER_AVAILABLE = true;
		}
	}

	/// <summary>
	/// The bool argument is not read; the lists come from the DatabaseHandler settings.
	/// serversLocation must be at least as long as servers, because the coroutine indexes both with
	/// the same index. A null list returns here without a log, and the flag stays false.
	/// </summary>
	private void DatabaseHandler_OnServerDone(bool value)
	{
		if (Singleton<DatabaseHandler>.Instance.settings.servers != null)
		{
			if (Singleton<DatabaseHandler>.Instance.settings.servers.Length > 0)
			{
				StartCoroutine(IE_PingServers_IOS(Singleton<DatabaseHandler>.Instance.settings.servers, Singleton<DatabaseHandler>.Instance.settings.serversLocation));
			}
			else
			{
				Debug.LogError("No server available");
			}
		}
	}

	/// <summary>
	/// Ping.Send from System.Net is synchronous, so each call holds up the frame until a reply or
	/// timeout. A server whose reply is not Success is not sent again and gains no more samples.
	/// This variant stops once testTime runs out, whatever the sample counts.
	/// </summary>
	private IEnumerator IE_PingServers_Android(string[] serverIDs, string[] serverLocations)
	{
		print("IE_PingServers_Android");
		WaitForSeconds waitTime = new WaitForSeconds(0.2f);
		// testTime drops by 0.2 on each pass to match waitTime, so it roughly tracks elapsed
		// seconds.
		float testTime = 1.2f;
		List<int>[] serverPingList = new List<int>[serverIDs.Length];
		System.Net.NetworkInformation.Ping[] pings = new System.Net.NetworkInformation.Ping[serverIDs.Length];
		System.Net.NetworkInformation.PingReply[] pingReplies = new System.Net.NetworkInformation.PingReply[serverIDs.Length];
		for (int i = 0; i < pings.Length; i++)
		{
			pings[i] = new System.Net.NetworkInformation.Ping();
			pingReplies[i] = pings[i].Send(serverIDs[i]);
			serverPingList[i] = new List<int>();
		}
		while (true)
		{
			for (int j = 0; j < pings.Length; j++)
			{
				if (pingReplies[j].Status == System.Net.NetworkInformation.IPStatus.Success && pingReplies[j].RoundtripTime >= 0)
				{
					serverPingList[j].Add((int)pingReplies[j].RoundtripTime);
					pingReplies[j] = pings[j].Send(serverIDs[j]);
				}
			}
			testTime -= 0.2f;
			if (testTime <= 0f)
			{
				// Because the comparison is strict, a server averaging 1000 or more never wins and
				// a tie keeps the earlier server. If every server is that slow, index stays -1 and
				// the failure branch runs.
				int lowestPing = 1000;
				int index = -1;
				for (int k = 0; k < serverPingList.Length; k++)
				{
					if (serverPingList[k].Count > 0)
					{
						int avgPing = Functions.AverageValue(serverPingList[k]);
						print("NetworkSetting - Test Server:" + serverLocations[k] + " " + serverIDs[k] + " avgPing:" + avgPing + " samples:" + serverPingList[k].Count);
						if (avgPing < lowestPing)
						{
							lowestPing = avgPing;
							index = k;
						}
					}
				}
				if (index != -1)
				{
					BEST_REGION_SERVER_ADDRESS = serverIDs[index];
					BEST_REGION_INDEX = index;
					BEST_REGION = serverLocations[index];
					IS_SERVER_AVAILABLE = true;
					print("NetworkSetting - Best server is " + BEST_REGION + " " + BEST_REGION_SERVER_ADDRESS + " avgPing" + Functions.AverageValue(serverPingList[index]));
					NetworkSettings.PingServersDone(this, new PingServerEventArgs
					{
						IsAvailable = true,
						ServerAddress = BEST_REGION_SERVER_ADDRESS,
						Region = BEST_REGION
					});
				}
				else
				{
					NetworkSettings.PingServersDone(this, new PingServerEventArgs
					{
						IsAvailable = false,
						ServerAddress = string.Empty,
						Region = string.Empty
					});
					Debug.LogError("No server available");
				}
				break;
			}
			yield return waitTime;
		}
	}

	/// <summary>
	/// Unity Ping objects do not block; they are polled every 0.2 s, and each finished ping with a
	/// time of zero or more is recorded and replaced by a new ping to the same address.
	/// </summary>
	private IEnumerator IE_PingServers_IOS(string[] serverIDs, string[] serverLocations)
	{
		print("IE_PingServers_IOS");
		WaitForSeconds waitTime = new WaitForSeconds(0.2f);
		float testTime = 1.2f;
		List<int>[] serverPingList = new List<int>[serverIDs.Length];
		Ping[] pings = new Ping[serverIDs.Length];
		for (int si = 0; si < pings.Length; si++)
		{
			pings[si] = new Ping(serverIDs[si]);
			serverPingList[si] = new List<int>();
		}
		while (true)
		{
			bool inFlight = false;
			for (int pi = 0; pi < pings.Length; pi++)
			{
				if (pings[pi].isDone && pings[pi].time >= 0)
				{
					serverPingList[pi].Add(pings[pi].time);
					pings[pi] = new Ping(serverIDs[pi]);
				}
				if (!pings[pi].isDone) inFlight = true;
			}
			// The first check runs before any wait, so freshly created pings are usually still
			// pending on that pass.
			testTime -= 0.2f;
			// The test ends once at least one server has two samples.
			int highestSamples = 0;
			for (int si = 0; si < serverPingList.Length; si++)
			{
				if (serverPingList[si].Count > highestSamples)
				{
					highestSamples = serverPingList[si].Count;
				}
			}
			// A failed ping is not replaced, so the test also ends once no ping is in flight.
			if (testTime <= 0f && (highestSamples >= 2 || !inFlight))
			{
				// Example: averages of 80, 45 and 45 select the second server, because a later
				// equal value does not replace it.
				int lowestPing = 1000;
				int index = -1;
				for (int si = 0; si < serverPingList.Length; si++)
				{
					if (serverPingList[si].Count > 0)
					{
						int avgPing = Functions.AverageValue(serverPingList[si]);
						print("NetworkSetting - Test Server:" + serverLocations[si] + " " + serverIDs[si] + " avgPing:" + avgPing + " samples:" + serverPingList[si].Count);
						if (avgPing < lowestPing)
						{
							lowestPing = avgPing;
							index = si;
						}
					}
				}
				if (index != -1)
				{
					// The statics are written before the event is raised, so handlers can read
					// either the arguments or the statics.
					BEST_REGION_SERVER_ADDRESS = serverIDs[index];
					BEST_REGION_INDEX = index;
					BEST_REGION = serverLocations[index];
					IS_SERVER_AVAILABLE = true;
					print("NetworkSetting - Best server is " + BEST_REGION + " " + BEST_REGION_SERVER_ADDRESS + " avgPing" + Functions.AverageValue(serverPingList[index]) + " testDuration:" + (Mathf.Abs(testTime) + 1f));
					NetworkSettings.PingServersDone(this, new PingServerEventArgs
					{
						IsAvailable = true,
						ServerAddress = BEST_REGION_SERVER_ADDRESS,
						Region = BEST_REGION
					});
				}
				else
				{
					NetworkSettings.PingServersDone(this, new PingServerEventArgs
					{
						IsAvailable = false,
						ServerAddress = string.Empty,
						Region = string.Empty
					});
					Debug.LogError("No server available");
				}
				break;
			}
			yield return waitTime;
		}
	}
}
