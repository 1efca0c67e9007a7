/*
 * Drives the lobby screen around an online match. Before a match it shows the local hero and waits
 * for an opponent, then charges the bet and stamina and animates the stake flowing into a shared
 * pot before raising onAnimationsDone. After a match it shows who won, pays out or records the
 * loss, and handles rematch requests. PrepareLobby sets up the waiting view, InitOpponent commits
 * the stake and starts IE_SwitchToGame, and Update runs the timed pot animations and the stamina
 * display every frame. PrepareAftermatch switches to Aftermatch and ScreenActivation then starts
 * IE_StartReward; a rematch needs both the local button and the opponent's Rematch event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class UiScreenLobby : UiScreen
{
    /// <summary>
    /// Winner markers and the local player's card; playerWinnerRank is shown only for a local win.
    /// </summary>
    [SerializeField]
    private GameObject playerWinner;
    [SerializeField]
    private GameObject playerWinnerRank;
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Text playerBet;
    [SerializeField]
    private Image playerImage;
    [SerializeField]
    private Image playerBlazon;


    /// <summary>
    /// Opponent card; its bet text copies the local bet text during the pot animation.
    /// </summary>
    [SerializeField]
    private GameObject opponentWinner;
    [SerializeField]
    private Text opponentName;
    [SerializeField]
    private Text opponentBet;
    [SerializeField]
    private Image opponentImage;
    [SerializeField]
    private Image opponentBlazon;

    /// <summary>
    /// Once an opponent is found, showObject appears and every hideObject entry is hidden;
    /// PrepareLobby does the reverse.
    /// </summary>
    [SerializeField]
    private GameObject showObject;
    [SerializeField]
    private GameObject[] hideObject;
    [SerializeField]
    private GameObject cancelButton;

    /// <summary>
    /// Stamina widgets refreshed by Update each frame; staminaArrow appears only after a match
    /// while stamina is below the hero's max.
    /// </summary>
    [SerializeField]
    private Text stamina;
    [SerializeField]
    private Image staminaFill;
    [SerializeField]
    private GameObject staminaArrow;
    [SerializeField]
    private GameObject staminaFillWhite;

    [SerializeField]
    private GameObject rematchButtonGO;
    [SerializeField]
    private Button rematchButton;
    [SerializeField]
    private GameObject cancelRematchButton;
    [SerializeField]
    private Text rewardText;

    /// <summary>
    /// defaultBet is the room bet as an int; currentBet and rewardBet are the animated amounts
    /// shown on the cards and in the pot.
    /// </summary>
    private int defaultBet;
    private float currentBet;
    private float rewardBet;
    private bool opponentSet;
    /// <summary>
    /// Progress values from 0 to 1 for the two pot animations; each grows by half the frame time,
    /// so each animation lasts about two seconds.
    /// </summary>
    private float timeCoins;
    private float timeRewarding;
    private bool winner;



    /// <summary>
    /// Coin tweens kept at zero scale by ScreenActivation until IE_SwitchToGame enlarges and plays
    /// them.
    /// </summary>
    [SerializeField]
    private Tween.Position[] tpCoins;
    [SerializeField]
    private Tween.Alpha tweenLocalCharacteAlpha;
    [SerializeField]
    private Tween.Alpha tweenOpponentCharacteAlpha;



    [SerializeField]
    private Tween.Position tpRank;
    /// <summary>
    /// IE_StartReward plays tpReward when the local player won and tpRewardOpponent otherwise.
    /// </summary>
    [SerializeField]
    private Tween.Position[] tpReward;
    [SerializeField]
    private Tween.Position[] tpRewardOpponent;
    /// <summary>
    /// True while Update drains the pot after IE_StartReward.
    /// </summary>
    private bool rewarding;

    [SerializeField]
    private GameObject bubble;
    [SerializeField]
    private Text bubbleText;

    [SerializeField]
    private GameObject bubbleLocal;
    [SerializeField]
    private Text bubbleLocalText;

    /// <summary>
    /// Set by PrepareAftermatch at zero stamina so Update can offer rematch again once stamina
    /// returns.
    /// </summary>
    private bool outOfStamina;

    [SerializeField]
    private GameObject[] hideCoinsAftermatch;

    [SerializeField]
    private string[] gameTips;
    [SerializeField]
    private Text gameTipsText;
    [SerializeField]
    private Sprite[] gameTipsSprite;
    [SerializeField]
    private Image gameTipsImage;
    /// <summary>
    /// -1 means no tip has been shown yet, so ExecuteTipNext picks a random start.
    /// </summary>
    private int gameTipID = -1;

    /// <summary>
    /// sentReady lets the pre-match onAnimationsDone fire once per stake; both rematch flags must
    /// be true before Update calls PrepareRematch; switchToGameReady defers IE_SwitchToGame until
    /// ScreenActivation, since a coroutine cannot start on an inactive GameObject.
    /// </summary>
    private bool sentReady;
    private bool rematchLocalReady;
    private bool rematchOpponentReady;
    private bool switchToGameReady;

    private HeroSettings selectedHero;

    [SerializeField]
    private GameObject staminaMinusGO;
    [SerializeField]
    private Tween.Player staminaMinus;

    [SerializeField]
    private UiRefillPopup staminaDetails;
    [SerializeField]
    private GameObject staminaDetailsGO;


    public delegate void EventHandler();

    /// <summary>
    /// Starts with an empty handler so it can be invoked even with no outside subscribers.
    /// </summary>
    public event EventHandler onAnimationsDone = () => { };


    public enum LobbyState
    {
        None,
        PreMatch,
        Aftermatch
    }

    private LobbyState lobbyState;

    /// <summary>
    /// Subscribes to opponent state changes, runs work deferred while the screen was inactive, and
    /// resets the stamina-cost, reward and coin tweens so they replay from their start.
    /// </summary>
    protected override void ScreenActivation()
    {
        Singleton<PhotonController>.Instance.onOpponentChangeState += OnOpponentChangeState;

        // Every activation in Aftermatch starts the payout coroutine with its progress reset to
        // zero.
        if (lobbyState == LobbyState.Aftermatch)
        {
            timeRewarding = 0;
            StartCoroutine(IE_StartReward());
        }


        if (switchToGameReady)
        {
            switchToGameReady = false;
            StartCoroutine(IE_SwitchToGame());
        }

        Singleton<UiHeader>.Instance.SetOptionsIcon(false);

        staminaMinusGO.SetActive(false);
        staminaMinus.Stop(0);
        staminaMinus.ResetToStart();

        staminaArrow.SetActive(false);

        foreach(Tween.Position tp in tpReward)
        {
            tp.Stop();
            tp.ResetToStart();
        }

        foreach(Tween.Position tp in tpRewardOpponent)
        {
            tp.Stop();
            tp.ResetToStart();
        }

        foreach(Tween.Position tp in tpCoins)
        {
            tp.transform.localScale = Vector3.zero;
            tp.Stop();
            tp.ResetToStart();
        }

    }

    protected override void ScreenDeactivation()
    {
        // Pairs with the subscription in ScreenActivation so handlers do not stack across
        // activations.
        Singleton<PhotonController>.Instance.onOpponentChangeState -= OnOpponentChangeState;

        Singleton<UiHeader>.Instance.SetOptionsIcon(true);

    }

    public void Start()
    {
        
    }

    public override void GoBack()
    {
    }


    public void Update()
    {

        // The Q key raises onAnimationsDone directly, without waiting for the pot animation.
        if (Input.GetKeyDown(KeyCode.Q))
        {
            onAnimationsDone();
        }

        // Pre-match pot: over two seconds each card's stake falls from defaultBet to 0 while the
        // pot rises to twice it; with a bet of 100, after one second timeCoins is 0.5, the cards
        // show 50 and the pot 100.
        if (opponentSet && currentBet> 0 && timeCoins < 1)
        {
            timeCoins += Time.deltaTime / 2.0f;

            rewardBet = Mathf.Lerp(0, defaultBet*2, timeCoins);
            currentBet = Mathf.Lerp(defaultBet, 0, timeCoins);

            playerBet.text = Functions.GetNumberFormat((int)currentBet);
            opponentBet.text = playerBet.text;
            rewardText.text = Functions.GetNumberFormat((int)rewardBet);

        }else if(opponentSet && currentBet == 0 && !sentReady)
        {
            // Mathf.Lerp clamps its factor, so the frame where timeCoins reaches 1 sets currentBet
            // to exactly 0 and this branch runs on the next frame, once per stake because of
            // sentReady; a zero bet reaches it as soon as opponentSet is true.
            sentReady = true;

            if (onAnimationsDone != null)
            {
                onAnimationsDone();
            }
        }

        // Aftermatch payout: the pot falls from twice the bet to 0 over about two seconds; with a
        // bet of 100 it reads 200, then 100 after one second.
        if (rewarding && timeRewarding<1)
        {
            timeRewarding += Time.deltaTime / 2.0f;

            rewardBet = Mathf.Lerp((defaultBet * 2), 0, timeRewarding);

            rewardText.text = Functions.GetNumberFormat((int)rewardBet);

        }else if (rewarding){
            // Once the pot reaches 0 the reward tweens switch from Loop to Once.
            rewarding = false;

            foreach(Tween.Position tp in tpReward)
            {
                tp.style = Tween.Tween.Style.Once;
            }

            foreach(Tween.Position tp in tpRewardOpponent)
            {
                tp.style = Tween.Tween.Style.Once;
            }

        }

        if (rematchLocalReady && rematchOpponentReady) //player have to click at rematch
        {
            // The flags are cleared right after so one pair of requests starts one rematch.
            PrepareRematch();
            rematchLocalReady = false;
            rematchOpponentReady = false;
        }

        // Below max stamina the white fill shows and the arrow shows only in Aftermatch; at or
        // above max both are hidden. The activeSelf checks skip SetActive calls that would change
        // nothing.
        if (selectedHero.stamina < selectedHero.GetUpgradeMaxStaminaValue())
        {
            if (!staminaArrow.activeSelf && lobbyState == LobbyState.Aftermatch)
            {
                staminaArrow.SetActive(true);
            }else if(staminaArrow.activeSelf && lobbyState != LobbyState.Aftermatch)
            {
                staminaArrow.SetActive(false);
            }

            if (!staminaFillWhite.activeSelf)
            {
                staminaFillWhite.SetActive(true);
            }
        }
        else {

            if (staminaFillWhite.activeSelf)
            {
                staminaFillWhite.SetActive(false);
            }

            if (staminaArrow.activeSelf)
            {
                staminaArrow.SetActive(false);
            }
        }

        // Undoes the zero-stamina block from PrepareAftermatch once stamina is positive, unless
        // the player has already asked for a rematch.
        if(selectedHero.stamina > 0 && outOfStamina && !rematchLocalReady)
        {
            rematchButton.interactable = true;
            bubbleLocal.SetActive(false);
            outOfStamina = false;
        }

        //UPDATE PLAYER INFO
        float progress = (selectedHero.stamina/(float)selectedHero.GetUpgradeMaxStaminaValue())  ;
        // With 3 of 5 stamina the fill is 0.6 and the text reads 3/5.
        staminaFill.fillAmount = progress;
        stamina.text = string.Format("{0}/{1}", selectedHero.stamina, selectedHero.GetUpgradeMaxStaminaValue());
    }

    /// <summary>
    /// Handles PhotonController events about the opponent: a lost connection or CantRematch removes
    /// the rematch options and leaves only cancel, while a Rematch request shows a prompt and marks
    /// the opponent ready.
    /// </summary>
    private void OnOpponentChangeState(PhotonController.ChangePlayerStateType type, bool value)
    {
        print("OnOpponentChangeState type "+type+" value "+value);



        if( type == PhotonController.ChangePlayerStateType.Connected)
        {

            if (value == false)//not connected
            {
                if (lobbyState == LobbyState.PreMatch)
                {
                    cancelButton.SetActive(true);
                }

                bubble.SetActive(true);
                bubbleText.text = "Sorry Can't Play Now";
                rematchButtonGO.SetActive(false);
                cancelRematchButton.SetActive(false);
                cancelButton.SetActive(true);
            }

        }else if(type == PhotonController.ChangePlayerStateType.Rematch)
        {

            if (value)//opponent want rematch
            {
                bubble.SetActive(true);
                bubbleText.text = "Play Again?";
                // Update starts the rematch once the local player has also pressed rematch, in
                // either order.
                rematchOpponentReady = true;
            }

        }else if(type == PhotonController.ChangePlayerStateType.CantRematch)
        {
            if (value)//opponent can't rematch
            {
                bubble.SetActive(true);
                bubbleText.text = "Sorry Can't Play Now";
                rematchButtonGO.SetActive(false);
                cancelRematchButton.SetActive(false);
                cancelButton.SetActive(true);
            }
        }





    }

    /// <summary>
    /// Switches to the after-match view and decides which rematch options remain; coins and stats
    /// are applied later by IE_StartReward using the stored winner flag.
    /// </summary>
    public void PrepareAftermatch(bool winner, bool rematch = false , bool disconnected = false)
    {
        if (disconnected)
        {
            winner = true;//opponent disconnect you win from game
        }

        // Stops the pre-match pot logic in Update until IE_SwitchToGame sets it again.
        opponentSet = false;

        lobbyState = LobbyState.Aftermatch;

        switchToGameReady = false;

        rematchLocalReady = false;
        rematchOpponentReady = false;

        if (winner)
        {
            playerWinner.SetActive(true);
            playerWinnerRank.SetActive(true);

            opponentWinner.SetActive(false);
        }else{
            playerWinner.SetActive(false);

            opponentWinner.SetActive(true);
        }

        for (int i = 0; i < hideCoinsAftermatch.Length; i++)
        {
            hideCoinsAftermatch[i].SetActive(false);
        }

        rematchButton.interactable = true;
        cancelRematchButton.SetActive(true);
        rematchButtonGO.SetActive(true);
        cancelButton.SetActive(false);

        if (disconnected)
        {
            bubble.SetActive(true);
            bubbleText.text = "Sorry Can't Play Now";
            rematchButton.interactable = false;
            rematchButtonGO.SetActive(false);
            cancelRematchButton.SetActive(false);
            cancelButton.SetActive(true);
        }
        else {
            bubble.SetActive(false);
        }

        // Zero stamina blocks rematch; outOfStamina lets Update lift the block later.
        if(selectedHero.stamina <= 0)
        {
            bubbleLocal.SetActive(true);
            bubbleLocalText.text = "Out of stamina.\n Sorry Can't Play Now!";
            rematchButton.interactable = false;
            outOfStamina = true;
        }else
        {
            bubbleLocal.SetActive(false);
            bubbleLocalText.text = "Play again?";
        }


        // Stored for IE_StartReward after the disconnect override above.
        this.winner = winner;

        // Only a loser is checked against the bet; if short, the opponent is told this player
        // cannot rematch and only cancel stays available.
        if(!winner && Singleton<GameSettings>.Instance.saveData.player.coins < defaultBet)
        {
            bubbleLocal.SetActive(true);
            bubbleLocalText.text = "Not enough coins. Sorry Can't Play Now";
            rematchButton.interactable = false;
            Singleton<GameMaster>.Instance.SendCantRematch();//we send you cant rematch :(
            rematchButtonGO.SetActive(false);
            cancelRematchButton.SetActive(false);
            cancelButton.SetActive(true);
        }

    }

    /// <summary>
    /// Resets the screen for a new match: picks the hero from the room settings, shows a tip,
    /// restores the waiting view, fills the local card and clears the pot state. It must run before
    /// Update, which reads selectedHero every frame, and before InitOpponent, which charges
    /// defaultBet.
    /// </summary>
    [ContextMenu("Prepare")]
    public void PrepareLobby()
    {
        selectedHero = Singleton<HeroPreferences>.Instance.heroSettings[Singleton<PhotonController>.Instance.roomSettings.Hero];



        ExecuteTipNext();

        rewarding = false;
        // Reward tweens return to their start and to Loop style, so the next payout plays from the
        // beginning.
        foreach (Tween.Position tp in tpReward)
        {
            tp.Stop();
            tp.ResetToStart();
            tp.style = Tween.Tween.Style.Loop;
        }
        foreach (Tween.Position tp in tpRewardOpponent)
        {
            tp.Stop();
            tp.ResetToStart();
            tp.style = Tween.Tween.Style.Loop;
        }



        //UPDATE LOBBY OBJECTS
        lobbyState = LobbyState.PreMatch;

        tweenLocalCharacteAlpha.ResetToStart();
        tweenOpponentCharacteAlpha.ResetToStart();

        for (int i = 0; i < hideCoinsAftermatch.Length; i++)
        {
            hideCoinsAftermatch[i].SetActive(true);
        }

        for (int i = 0; i < hideObject.Length; i++)
        {
            hideObject[i].SetActive(true);
        }

        showObject.SetActive(false);
        cancelButton.SetActive(true);

        playerWinner.SetActive(false);
        playerWinnerRank.SetActive(false);

        opponentWinner.SetActive(false);

        bubble.SetActive(false);
        bubbleLocal.SetActive(false);

        cancelRematchButton.SetActive(false);
        rematchButtonGO.SetActive(false);

        InitLocalPlayer();

        sentReady = false;
        timeCoins = 0;
        opponentSet = false;
    }

    /// <summary>
    /// Starts a new round with the same opponent: reloads the room bet, hides the after-match UI,
    /// charges the stake, calls UseStamina and replays the pot through IE_SwitchToGame. opponentSet
    /// is not reset here; PrepareAftermatch already cleared it.
    /// </summary>
    public void PrepareRematch()
    {
        lobbyState = LobbyState.PreMatch;

        bubbleLocal.SetActive(false);
        bubble.SetActive(false);

        playerWinner.SetActive(false);
        playerWinnerRank.SetActive(false);

        opponentWinner.SetActive(false);

        cancelRematchButton.SetActive(false);
        rematchButtonGO.SetActive(false);

        currentBet = Singleton<PhotonController>.Instance.roomSettings.Bet;
        defaultBet = ((int)currentBet);

        rewardBet = 0;

        for (int i = 0; i < hideObject.Length; i++)
        {
            hideObject[i].SetActive(false);
        }

        for (int i = 0; i < hideCoinsAftermatch.Length; i++)
        {
            hideCoinsAftermatch[i].SetActive(true);
        }



        // With sentReady and timeCoins cleared, Update replays the pot fill and raises
        // onAnimationsDone again.
        sentReady = false;
        timeCoins = 0;

        // The stake is deducted here and in InitOpponent; a win credits twice defaultBet in
        // IE_StartReward.
        Singleton<GameSettings>.Instance.saveData.player.coins -= defaultBet;

        staminaMinusGO.SetActive(true);
        staminaMinus.Play();

        Singleton<UiHeader>.Instance.UpdateCoins(true , false);
        selectedHero.UseStamina();

        // An inactive screen cannot start the coroutine, so ScreenActivation starts it later
        // through switchToGameReady.
        if (gameObject.activeSelf)
        {
            StartCoroutine(IE_SwitchToGame());
        }
        else {
            switchToGameReady = true;
        }
    }

    /// <summary>
    /// Fills the local card and sets both currentBet and defaultBet from the room bet, so the pot
    /// animation starts with the full stake on the card and an empty pot.
    /// </summary>
    public void InitLocalPlayer()
    {
        playerName.text = Singleton<GameSettings>.Instance.saveData.playerName;
        playerBlazon.sprite = Singleton<BlazonManager>.Instance.GetPlayerBlazon();
        playerBet.text = Functions.GetNumberFormat(Singleton<PhotonController>.Instance.roomSettings.Bet);

        playerImage.sprite = selectedHero.image;

        float scale = selectedHero.imageEnemyScale;
        playerImage.transform.localScale = new Vector3(scale, scale, scale);
        playerImage.SetNativeSize();

        currentBet = Singleton<PhotonController>.Instance.roomSettings.Bet;
        defaultBet = ((int)currentBet);

        rewardBet = 0;

        tweenLocalCharacteAlpha.PlayForward();

        rewardText.text = rewardBet.ToString();
    }

    /// <summary>
    /// Called once the opponent is known: fills their card, switches to the found-opponent view,
    /// charges the local stake and stamina, sets up the in-game header with the opponent's name,
    /// rank and blazon, and starts IE_SwitchToGame.
    /// </summary>
    public void InitOpponent(string playerName , int heroID , int blazonID , int rank)
    {
        print("InitOpponent");

        opponentName.text = playerName;
        opponentBlazon.sprite = Singleton<BlazonManager>.Instance.GetBlazon(blazonID);
        opponentImage.sprite = Singleton<HeroPreferences>.Instance.heroSettings[heroID].imageEnemy;

        float scale = Singleton<HeroPreferences>.Instance.heroSettings[heroID].imageEnemyScale;
        // The negative X scale mirrors the opponent's image horizontally.
        opponentImage.transform.localScale = new Vector3(-scale, scale,scale);
        opponentImage.SetNativeSize();

        tweenOpponentCharacteAlpha.PlayForward();

        opponentBet.text = Functions.GetNumberFormat(Singleton<PhotonController>.Instance.roomSettings.Bet);

        

        for (int i = 0; i < hideObject.Length; i++)
        {
            hideObject[i].SetActive(false);
        }

        showObject.SetActive(true);
        cancelButton.SetActive(false);

        Singleton<GameSettings>.Instance.saveData.player.coins -= defaultBet;

        staminaMinusGO.SetActive(true);
        staminaMinus.Play();

        selectedHero.UseStamina();

        Singleton<UiHeader>.Instance.UpdateCoins(true, false);
        Singleton<UiManager>.Instance.uiHeaderGame.Init(playerName , rank , blazonID);

        if (gameObject.activeSelf)
        {
            StartCoroutine(IE_SwitchToGame());
        }
        else {
            switchToGameReady = true;
        }

    }

    /// <summary>
    /// Disconnects from Photon when connected, then returns to the Play screen.
    /// </summary>
    public void ExecuteCancel()
    {
        Singleton<AudioManager>.Instance.PlayUiClick();
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }

        Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Play , 0);
    }

    /// <summary>
    /// Runs the same steps as ExecuteCancel.
    /// </summary>
    public void ExecuteCancelRematch()
    {
        Singleton<AudioManager>.Instance.PlayUiClick();
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }

        Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Play, 0);
    }

    /// <summary>
    /// Sends the request to the opponent and disables the button so it is sent once; the rematch
    /// starts in Update when the opponent's request has also arrived.
    /// </summary>
    public void ExecuteRematch()
    {
        Singleton<AudioManager>.Instance.PlayUiClick();
        Singleton<GameMaster>.Instance.SendRematch();//send opponent we want play again

        rematchLocalReady = true;

        rematchButton.interactable = false;
        bubbleLocalText.text = "Play again?";
        bubbleLocal.SetActive(true);

        

    }

    /// <summary>
    /// After a one-second pause, starts the pot drain in Update, plays the reward tweens for the
    /// winning side and updates saved stats. A win adds twice the bet to coins and coinsWon, adds
    /// one exp and requests a leaderboard update; a loss counts the match and resets the current
    /// streak. A won bet of 100 credits 200, which is the 100 staked earlier plus 100.
    /// </summary>
    IEnumerator IE_StartReward()
    {
        yield return new WaitForSeconds(1.0f);


        rewarding = true;
        Singleton<AudioManager>.Instance.PlayUiOneShotSound(AudioManager.SoundType.Coins , 0 , 0);
        if (winner)
        {
            foreach (Tween.Position tp in tpReward)
            {
                tp.Stop();
                tp.ResetToStart();
                tp.style = Tween.Tween.Style.Loop;
                tp.PlayForward();
            }
        }else{
            foreach(Tween.Position tp in tpRewardOpponent)
            {
                tp.Stop();
                tp.ResetToStart();
                tp.style = Tween.Tween.Style.Loop;
                tp.PlayForward();
            }
        }


        if (winner)
        {


            Singleton<GameSettings>.Instance.saveData.stats.coinsWon += (defaultBet*2);
            Singleton<GameSettings>.Instance.saveData.stats.matchesWon++;
            Singleton<GameSettings>.Instance.saveData.stats.matchesCurrentWinStreak++;

            // The best streak only grows, copying the current streak whenever it is exceeded.
            if (Singleton<GameSettings>.Instance.saveData.stats.matchesCurrentWinStreak > Singleton<GameSettings>.Instance.saveData.stats.matchesWinStreak)
            {
                Singleton<GameSettings>.Instance.saveData.stats.matchesWinStreak = Singleton<GameSettings>.Instance.saveData.stats.matchesCurrentWinStreak;
            }

            Singleton<GameSettings>.Instance.saveData.player.coins += (defaultBet * 2);
            Singleton<UiHeader>.Instance.UpdateCoins(true , false);

            Singleton<GameSettings>.Instance.saveData.player.exp++;
            Singleton<UiHeader>.Instance.UpdateHeader();

            StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateLeaderboard(Singleton<RankPreferences>.Instance.CurrentRank()));

        }else{
            Singleton<GameSettings>.Instance.saveData.stats.matchesLost++;
            Singleton<GameSettings>.Instance.saveData.stats.matchesCurrentWinStreak = 0;
        }

    }

    /// <summary>
    /// After one second sets opponentSet, which starts the pot fill in Update, and shows the coin
    /// tweens looping; two seconds later they switch to Once, matching the roughly two-second fill.
    /// </summary>
    IEnumerator IE_SwitchToGame()
    {

        yield return new WaitForSeconds(1.0f);

        //SHOW INFO
        opponentSet = true;

        Singleton<AudioManager>.Instance.PlayUiOneShotSound(AudioManager.SoundType.Coins, 0, 0);

        for (int i = 0; i < tpCoins.Length; i++)
        {
            tpCoins[i].transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            tpCoins[i].style = Tween.Tween.Style.Loop;
            tpCoins[i].PlayForward();
        }


        yield return new WaitForSeconds(2.0f);

        for (int i = 0; i < tpCoins.Length; i++)
        {
            tpCoins[i].style = Tween.Tween.Style.Once;
        }

    }

    /// <summary>
    /// Buys stamina through the hero with meats; if the hero then has stamina and no rematch
    /// request is pending, rematch is offered again, and the refill popup is refreshed.
    /// </summary>
    public void ExecuteFullStamina() {
        Singleton<AudioManager>.Instance.PlayUiClick();

        selectedHero.BuyStamina(Currency.meats, 5);


        if (selectedHero.stamina > 0 && !rematchLocalReady)
        {
            rematchButton.interactable = true;
            bubbleLocal.SetActive(false);
        }
        

        staminaDetails.Refresh();
    }

    /// <summary>
    /// Does the same as ExecuteFullStamina but pays with coins.
    /// </summary>
    public void ExecuteOneStamina()
    {
        Singleton<AudioManager>.Instance.PlayUiClick();

        selectedHero.BuyStamina(Currency.coins, 100);


        if (selectedHero.stamina > 0 && !rematchLocalReady )
        {
            rematchButton.interactable = true;
            bubbleLocal.SetActive(false);
        }

        staminaDetails.Refresh();
    }

    /// <summary>
    /// Shows the next tip: the first call picks a random index and later calls step forward,
    /// wrapping to 0, so with 3 tips index 2 is followed by 0. gameTipsSprite is read with the same
    /// index, so the two arrays pair by position.
    /// </summary>
    public void ExecuteTipNext()
    {
        if(gameTipID == -1)
        {
            gameTipID =Random.Range(0, gameTips.Length);
        } else if (gameTipID + 1 >= gameTips.Length)
        {
            gameTipID = 0;
        }
        else
        {
            gameTipID++;
        }

        gameTipsText.text = gameTips[gameTipID];
        gameTipsImage.sprite = gameTipsSprite[gameTipID];
        gameTipsImage.SetNativeSize();
    }
    /// <summary>
    /// Opens the stamina refill popup only in Aftermatch; in other states the call does nothing.
    /// </summary>
    public void ExecuteStaminaDetail()
    {
        if(lobbyState == LobbyState.Aftermatch)
        {
            Singleton<AudioManager>.Instance.PlayUiClick();
            staminaDetails.Init(UiManager.Screens.Lobby);
            staminaDetailsGO.SetActive(true);
        }
    }
}
