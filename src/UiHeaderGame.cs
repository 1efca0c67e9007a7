/*
 * Fills the match header with both players' name, rank and blazon, the reward and a wifi
 * indicator. ShowWifi shows the indicator for a set time that Update counts down, while
 * InternetChanged sets it directly without touching the timer or IsWifiVisible.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiHeaderGame : MonoBehaviour {
	[SerializeField] private Text playerNickname = null;
	[SerializeField] private Text playerRank = null;
	[SerializeField] private Image playerBlazon = null;

	[SerializeField] private Text opponentNickname = null;
	[SerializeField] private Text opponentRank = null;
	[SerializeField] private Image opponentBlazon = null;

	[SerializeField] private Text rewardCoins = null;

	[SerializeField] GameObject wifi = null;

	public bool IsWifiVisible { get; private set; }

	/// <summary>
	/// Seconds left before the wifi icon hides; zero or below means no countdown is running.
	/// </summary>
	float _timeToHideWifi;
   

	public void Start()
	{
		wifi.SetActive(false);
		IsWifiVisible = false;
	}

	 public void Init(string opponentName, int opponentRank, int blazonID)
     {
		playerNickname.text = Singleton<GameSettings>.Instance.saveData.playerName;
		playerRank.text = Singleton<RankPreferences>.Instance.CurrentRank().ToString();
		playerBlazon.sprite = Singleton<BlazonManager>.Instance.GetPlayerBlazon();
		// An empty opponent name, or a blazonID of -1, leaves the current text or sprite as it is.
		if (opponentName.Length > 0)
		{
			opponentNickname.text = opponentName; 
		}
		if (blazonID != -1)
		{
		    opponentBlazon.sprite = Singleton<BlazonManager>.Instance.GetBlazon(blazonID);
		}
		this.opponentRank.text = opponentRank.ToString();
		// The reward shown is twice the room bet; for example, a bet of 50 displays 100.
		rewardCoins.text = Functions.GetNumberFormat(Singleton<PhotonController>.Instance.roomSettings.Bet * 2);
		wifi.SetActive(false);
		IsWifiVisible = false;
	}

	public void InternetChanged(bool isOnline)
	{
		Debug.Log("InternetChanged" + isOnline);
		wifi.SetActive(!isOnline);
	}

	private void Update()
	{
		if (_timeToHideWifi > 0)
		{
			_timeToHideWifi -= Time.deltaTime;
			// Hides the icon once the timer crosses zero; the timer then stays at or below zero,
			// so this runs once per ShowWifi call.
			if (_timeToHideWifi <= 0)
			{
				wifi.SetActive(false);
				IsWifiVisible = false;
			}
		}
	}

	public void ShowWifi(float duration)
	{
		wifi.SetActive(true);
		_timeToHideWifi = duration;
		IsWifiVisible = true;
	}

}
