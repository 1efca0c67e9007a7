/*
 * Runs the menu header: the player's name, rank and blazon, the coin and meat counters, an offline
 * icon and a stats popup. Start hides the offline icon and fills in every value at once. The coins
 * and meats fields hold the values currently on screen. UpdateCoins and UpdateMeats either jump
 * straight to the saved totals or start a coroutine that counts the display from the shown value
 * to the saved one over several frames, while a tween shows the signed difference. Button handlers
 * do nothing while the Lobby screen is current.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UiHeader : Singleton<UiHeader>
{
	public Text nicknameText;
	public Text rankText;

	public Text coinsText;
	public Text coinsTweenText;
	public Text meatsText;
	public Text meatsTweenText;

	[SerializeField] private Image blazon = null;
	public Image expFill;
	[SerializeField] private GameObject wifi = null;
	[SerializeField] private GameObject optionsIcon = null;
	[SerializeField] private GameObject stats = null;
	[SerializeField] private Text statsText = null;

	/// <summary>
	/// The last value written to coinsText. The animation counts from here toward the saved total,
	/// and SetCoins keeps this field up to date.
	/// </summary>
	private int coins;
	private int meats;

	public Tween.Player coinsPlayer;
	public Tween.Player meatsPlayer;

	private void Start()
	{
		wifi.SetActive(false);

		UpdateHeader();
		UpdateCoins(false, false);
		UpdateMeats(false, false);
	}

	public void UpdateHeader()
	{
		rankText.text = Singleton<RankPreferences>.Instance.CurrentRank().ToString();
		nicknameText.text = Singleton<GameSettings>.Instance.saveData.playerName;

		blazon.sprite = Singleton<BlazonManager>.Instance.GetPlayerBlazon();

		// The experience bar is always drawn full here.
		expFill.fillAmount = 1;
	}

	public void SetOptionsIcon(bool enable)
	{
		optionsIcon.SetActive(enable);
	}

    public void ExecuteOptions()
    {
		if (AllowTouch())
		{
			Singleton<AudioManager>.Instance.PlayUiClick();
			Singleton<UiManager>.Instance.ShowOptions();
		}
	}

	public void ExecuteCoins()
	{
		if (AllowTouch())
		{
			Singleton<UiManager>.Instance.uiBottom.ExecuteButtonShop();
		}
	}

	public void ExecuteMeats()
	{
		if (AllowTouch())
		{
			Singleton<UiManager>.Instance.uiBottom.ExecuteButtonShop();
		}
	}

	public void ExecutePlayerSettings()
	{
		if (AllowTouch())
			Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Player, 0f);
	}

	public void ExecutePlayerTree()
	{
		if (AllowTouch())
		{
			Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.PlayerTree, 0f);
		}
	}

	public void SetStats(bool active)
	{
		stats.SetActive(active);
	}

	public void ExecuteStats()
	{
		if (AllowTouch())
		{
			// Lists matches won/lost, win streak, coins won, heroes bought and upgrades bought,
			// one per line, then toggles the panel; the text is refreshed on every press,
			// including the press that closes the panel.
			statsText.text = string.Format("{0}/{1}\n{2}\n{3}\n{4}\n{5}",
			Singleton<GameSettings>.Instance.saveData.stats.matchesWon,
			Singleton<GameSettings>.Instance.saveData.stats.matchesLost,
			Singleton<GameSettings>.Instance.saveData.stats.matchesWinStreak,
			Singleton<GameSettings>.Instance.saveData.stats.coinsWon,
			Singleton<GameSettings>.Instance.saveData.stats.heroesBought,
			Singleton<GameSettings>.Instance.saveData.stats.upgradesBought);
			stats.SetActive(!stats.activeSelf);
		}
	}

	private bool AllowTouch()
	{
		// Header buttons are ignored only on the Lobby screen; every other screen allows them.
		if (Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Lobby)
		{
			return false;
		}
		return true;
	}

	public void UpdateCoins(bool animation, bool withSound = true)
	{
		if (animation)
		{
			StartCoroutine(IE_UpdateCoins(withSound));
		}
		else
		{
			// Without animation, the tween player is reset to its end and the saved value is
			// written directly, with no coroutine started.
			coinsPlayer.ResetToEnd();
			SetCoins(Singleton<GameSettings>.Instance.saveData.player.coins);
		}
	}

	public void UpdateMeats(bool animation, bool withSound = true)
	{
		if (animation)
		{
			StartCoroutine(IE_UpdateMeats(withSound));
		}
		else
		{
			meatsPlayer.ResetToEnd();
			SetMeats(Singleton<GameSettings>.Instance.saveData.player.meats);
		}
	}

	IEnumerator IE_UpdateCoins(bool withSound)
	{
		// The step is the difference divided by 15, so the count takes about 15 frames at any
		// size. Example: going from 100 to 400 gives absCoins 300 and a delta of 20 per frame.
		int absCoins = Mathf.Abs(coins - Singleton<GameSettings>.Instance.saveData.player.coins);

		float animatedCoins = coins;
		float delta = 15.0f / 225.0f * absCoins;

		bool isAnimationFinished = false;

		coinsPlayer.ResetToEnd();

		// The floating label shows the signed difference, such as "+300"; when the two values are
		// equal, no tween plays.
		if (coins > Singleton<GameSettings>.Instance.saveData.player.coins)
		{
			coinsTweenText.color = Color.white;
			coinsTweenText.text = "-" + Functions.GetCurrencyFormat(coins - Singleton<GameSettings>.Instance.saveData.player.coins);
			coinsPlayer.Play();
		}
		else if (coins < Singleton<GameSettings>.Instance.saveData.player.coins)
		{
			coinsTweenText.color = Color.white;
			coinsTweenText.text = "+" + Functions.GetCurrencyFormat(Singleton<GameSettings>.Instance.saveData.player.coins - coins);
			coinsPlayer.Play();
		}

		while (true)
		{
			// Takes one step per frame, at the end of the frame. Each step rereads the saved
			// total, so a change made during the animation moves the target.
			yield return new WaitForEndOfFrame();
			if (!isAnimationFinished)
			{
				if (coins > Singleton<GameSettings>.Instance.saveData.player.coins)
				{
					animatedCoins -= delta;
					// Reaching or passing the target jumps to the exact saved value, which
					// discards rounding from the last float step.
					if (animatedCoins <= Singleton<GameSettings>.Instance.saveData.player.coins)
					{
						SetCoins(Singleton<GameSettings>.Instance.saveData.player.coins);
						isAnimationFinished = true;
					}
					else
					{
						// In-between values are truncated to int for display.
						coinsText.text = Functions.GetCurrencyFormat((int)animatedCoins);
					}
				}
				else if (coins < Singleton<GameSettings>.Instance.saveData.player.coins)
				{
					animatedCoins += delta;
					if (animatedCoins >= Singleton<GameSettings>.Instance.saveData.player.coins)
					{
						SetCoins(Singleton<GameSettings>.Instance.saveData.player.coins);
						isAnimationFinished = true;
					}
					else
					{
						coinsText.text = Functions.GetCurrencyFormat((int)animatedCoins);
					}
				}
				else
				{
					// When the shown and saved values are already equal, the coroutine finishes
					// after a single frame.
					SetCoins(Singleton<GameSettings>.Instance.saveData.player.coins);
					isAnimationFinished = true;
				}
			}

			if (isAnimationFinished)
			{
				// This final SetCoins stores the saved total in coins, so the next animation
				// starts from the value now on screen.
				SetCoins(Singleton<GameSettings>.Instance.saveData.player.coins);
				yield break;
			}
		}
	}

	/// <summary>
	/// Uses the same counting method as IE_UpdateCoins, applied to meats, meatsText and
	/// meatsPlayer.
	/// </summary>
	IEnumerator IE_UpdateMeats(bool withSound)
	{
		int absMeats = Mathf.Abs(meats - Singleton<GameSettings>.Instance.saveData.player.meats);

		float animatedMeats = meats;
		float delta = 15.0f / 225.0f * absMeats;

		bool isAnimationFinished = false;

		meatsPlayer.ResetToEnd();

		if (meats > Singleton<GameSettings>.Instance.saveData.player.meats)
		{
			meatsTweenText.color = Color.white;
			meatsTweenText.text = "-" + Functions.GetCurrencyFormat(meats - Singleton<GameSettings>.Instance.saveData.player.meats);
			meatsPlayer.Play();
		}
		else if (meats < Singleton<GameSettings>.Instance.saveData.player.meats)
		{
			meatsTweenText.color = Color.white;
			meatsTweenText.text = "+" + Functions.GetCurrencyFormat(Singleton<GameSettings>.Instance.saveData.player.meats - meats);
			meatsPlayer.Play();
		}

		while (true)
		{
			yield return new WaitForEndOfFrame();
			if (!isAnimationFinished)
			{
				if (meats > Singleton<GameSettings>.Instance.saveData.player.meats)
				{
					animatedMeats -= delta;
					if (animatedMeats <= Singleton<GameSettings>.Instance.saveData.player.meats)
					{
						SetMeats(Singleton<GameSettings>.Instance.saveData.player.meats);
						isAnimationFinished = true;
					}
					else
					{
						meatsText.text = Functions.GetCurrencyFormat((int)animatedMeats);
					}
				}
				else if (meats < Singleton<GameSettings>.Instance.saveData.player.meats)
				{
					animatedMeats += delta;
					if (animatedMeats >= Singleton<GameSettings>.Instance.saveData.player.meats)
					{
						SetMeats(Singleton<GameSettings>.Instance.saveData.player.meats);
						isAnimationFinished = true;
					}
					else
					{
						meatsText.text = Functions.GetCurrencyFormat((int)animatedMeats);
					}
				}
				else
				{
					SetMeats(Singleton<GameSettings>.Instance.saveData.player.meats);
					isAnimationFinished = true;
				}
			}

			if (isAnimationFinished)
			{
				SetMeats(Singleton<GameSettings>.Instance.saveData.player.meats);
				yield break;
			}
		}
	}

	public void InternetChanged(bool isOnline)
	{
		Debug.Log("InternetChanged" + isOnline);
		// The wifi icon is shown while offline and hidden again when the device is back online.
		wifi.SetActive(!isOnline);
	}

	private void SetCoins(int value)
	{
		coins = value;
		// The field and the text change together, so the animation's starting point always matches
		// what is displayed.
		coinsText.text = Functions.GetCurrencyFormat(coins);
	}

	private void SetMeats(int value)
	{
		meats = value;
		meatsText.text = Functions.GetCurrencyFormat(meats);
	}
}
