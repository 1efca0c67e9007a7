/*
 * Drives an in-game status and debug panel. Button handlers toggle the debug screen, disconnect,
 * reset, toggle the simple input AI and apply cheat actions to the local or remote players. Update
 * refreshes the ping readout every frame and shows a warning object while ping is above 100, using
 * a flag so the object's active state changes only on transitions. Network stats go into a panel
 * created from a prefab on first use and reused afterwards. Init sets the warning and debug screen
 * to their starting states.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiController : Singleton<UiController>
{



    public Text masterClientText;
    public Text ping;
    public Text pingWarning;
    public GameObject pingWarningGo;
    public GameObject disconnectedGo;

    public Image simpleAiImage;
    public Text photonTime;
    public Text missingPackets;

    public Tween.Color tweenColor;

    public GameObject uiNetworkStatsPrefab;

    public GameObject debugScreen;





    /// <summary>
    /// Mirrors the active state of pingWarningGo, so Update calls SetActive only when ping crosses
    /// the threshold instead of on every frame.
    /// </summary>
    private bool mPingWarningVisible = false;

    /// <summary>
    /// Created from uiNetworkStatsPrefab on the first ShowNetworkStats call that has data; later
    /// calls reactivate this instance instead of creating another.
    /// </summary>
    private GameObject uiNetworkStats;

    public void Init()
    {
        mPingWarningVisible = false;
        pingWarningGo.SetActive(false);
        // The debug screen starts visible only when the DEBUG setting is on.
        if (Singleton<GameSettings>.Instance.DEBUG)
		{
			debugScreen.SetActive(true);
		} else
		{
			debugScreen.SetActive(false);
		}
    }

	public void ExecuteButtonShowDebug()
	{
		// Outside DEBUG this button can only hide the debug screen, never show it.
		if (Singleton<GameSettings>.Instance.DEBUG)
		{
			debugScreen.SetActive(!debugScreen.GetActive());
		} else
		{
            debugScreen.SetActive(false);
        }
	}

    public void ExecuteButtonExit()
    {
        PhotonNetwork.Disconnect();
    }

    public void ExecuteButtonReset()
    {
        Singleton<PhotonController>.Instance.ResetGame();
    }

    public void ExecuteSimpleAi()
    {
        // Flips the AI flag, then repaints the indicator so the image color matches the new state.
        Singleton<GameMaster>.Instance.simpleInputAI.isRunning = !Singleton<GameMaster>.Instance.simpleInputAI.isRunning;
        UpdateVisualSimpleAi();
    }

    public void ExecuteButtonPause()
    {
        Singleton<PhotonController>.Instance.ChangeGameState(GameStateManager.IsRunning, 0f);
    }

    public void ExecuteButtonSpecial()
    {
        if (GameStateManager.IsRunning)
        {
            // Finds the local entry in Photon's player list, then calls SendEvent_AddPoint(true)
            // on every GameMaster player with that Photon ID; nothing happens unless the game is
            // running.
            for (int j = 0; j < PhotonNetwork.playerList.Length; j++)
            {
                if (PhotonNetwork.playerList[j].IsLocal)
                {
                    int photonId = PhotonNetwork.playerList[j].ID;
                    for (int i = 0; i < GameMaster.players.Count; i++)
                    {
                        if (GameMaster.players[i].PhotonId == photonId)
                        {
                            GameMaster.players[i].CharacterPowerUp.SendEvent_AddPoint(true);
                        }
                    }
                }
            }
        }

    }

    public void ExecuteKill1()
    {
        if (GameStateManager.IsRunning)
        {
            for (int i = 0; i < GameMaster.players.Count; i++)
            {
                // Deals 200 damage to each player whose PhotonId matches the local player;
                // ExecuteKill2 uses the opposite test to damage everyone else.
                if (GameMaster.players[i].PhotonId == GameMaster.GetLocalPlayerPhotonId())
                {
                    GameMaster.players[i].AddDamage(200f, Player.DamageType.None);
                }
            }
        }

    }

    public void ExecuteKill2()
    {
        if (GameStateManager.IsRunning)
        {
            for (int i = 0; i < GameMaster.players.Count; i++)
            {
                if (GameMaster.players[i].PhotonId != GameMaster.GetLocalPlayerPhotonId())
                {
                    GameMaster.players[i].AddDamage(200f, Player.DamageType.None);
                }
            }
        }

    }

    public void UpdateVisualSimpleAi()
    {
        if (Singleton<GameMaster>.Instance.simpleInputAI.isRunning)
        {
            simpleAiImage.color = Color.green;
        }
        else
        {
            simpleAiImage.color = Color.grey;
        }
    }

	private void Update()
	{
        ping.text = PhotonNetwork.GetPing().ToString();

        // Example: a ping of 120 activates the warning and writes "120"; once ping is back at 100
        // or below, the warning is hidden a single time.
        if (PhotonNetwork.GetPing() > 100)
        {
            if (!mPingWarningVisible)
            {
                pingWarningGo.SetActive(true);
                mPingWarningVisible = true;
            }
            pingWarning.text = PhotonNetwork.GetPing().ToString();
        }
        else if (mPingWarningVisible)
        {
            mPingWarningVisible = false;
            pingWarningGo.SetActive(false);
        }


    }

    private int photonLostPackets;
    public void SetMissingPackets(int count)
    {
        // The text reads, for example, "miss. 3"; the color tween plays forward only for a nonzero
        // count.
        missingPackets.text = "miss. " + count.ToString();
        if (count != 0)
            tweenColor.PlayForward();
    }

    public void ExecuteLagSimButton()
    {
        var sim = Singleton<PhotonLagSimulationGui>.Instance;
		sim.Visible = !sim.Visible;

    }


    public void Clear()
    {
        disconnectedGo.SetActive(false);
    }

    public void ShowNetworkStats(NetworkStats stats)
    {
		// When stats has no data, nothing changes and an existing panel keeps its current
		// visibility.
		if (stats.IsAnyData())
		{
		   if (uiNetworkStats == null)
		   {
			   if (uiNetworkStatsPrefab != null)
			   {
				   // Parented to this controller's transform; if no prefab is assigned, no panel
				   // is ever shown.
				   uiNetworkStats = Instantiate(uiNetworkStatsPrefab, transform);
			   }
		   }
		   else
		   {
			   uiNetworkStats.SetActive(true);
		   }

		   if (uiNetworkStats != null)
		   {
			   // Expects the prefab to have children named AvgPing and HPing, each with a Text
			   // component.
			   var avg = uiNetworkStats.transform.Find("AvgPing").GetComponent<Text>();
			   var highest = uiNetworkStats.transform.Find("HPing").GetComponent<Text>();

			   avg.text = "AVG. ping: " + stats.GetAveragePing();
			   highest.text = "H. ping: " + stats.GetHighestPing();
		   }
	   } 
    }

    public void HideNetworkStats()
    {
		if (uiNetworkStats != null)
		{
			uiNetworkStats.SetActive(false);
		}
    }
}
