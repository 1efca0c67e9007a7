/*
 * Runs the in-match HUD: a floating health bar for each player, the countdown and end-of-match
 * banner, and emoji reactions. RegisterPlayer appends a bar to healthBars and the player's
 * transform to playerTransforms at the same index, and subscribes to that player's health and
 * speed events. The players' ids are then used directly as indexes into healthBars. Each frame,
 * Update pins every bar above its transform through the world camera found in ScreenActivation,
 * and eases the damage fill toward the health fill. Clear destroys the bars and drops the camera,
 * so bars only track again after ScreenActivation runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiScreenGame : UiScreen
{
    public override void GoBack()
    {
    }

    /// <summary>
    /// Canvas space that world positions are projected into when placing the health bars.
    /// </summary>
    public RectTransform uiCanvasRT;

    /// <summary>
    /// Index 0 colours the local player's bar (or PhotonId 1 on a custom-server master) and index 1
    /// colours every other bar, so at least two entries are needed.
    /// </summary>
    public Color[] healthBarColors;

    public Color[] healthBarColorsDamage;

    public GameObject healthBarPrefab;

    public Transform healthBarsContainer;

    public Text countdownText;

    public Text mainText;

    public Image centerImage;

    [SerializeField] private Tween.Player centerImageTP;

    /// <summary>
    /// Read at index 0 for victory, 1 for defeat and 2 for sudden death, so three entries are
    /// needed.
    /// </summary>
    [SerializeField]
    private Sprite[] endSprites;

    /// <summary>
    /// Read at indexes 0 to 3 for countdown values 3, 2, 1 and 0; index 0 also serves as the idle
    /// sprite when the image is hidden.
    /// </summary>
    [SerializeField]
    private Sprite[] startSprites;

    /// <summary>
    /// Raised with true on press and false on release by the Execute button handlers below.
    /// </summary>
    public event OnButtonPressedHandler onButtonPressedRight;

    public event OnButtonPressedHandler onButtonPressedLeft;

    public delegate void OnButtonPressedHandler(bool isDown);

    protected override void ScreenActivation()
    {
        UiController.Instance.Init();
        UiController.Instance.ExecuteButtonShowDebug();
        // Needs an object tagged GameCamera in the scene; until worldCamera is set, Update leaves
        // the bars unpositioned.
        worldCamera = GameObject.FindGameObjectWithTag("GameCamera").GetComponent<Camera>();
        centerImage.sprite = startSprites[0];
        centerImage.gameObject.SetActive(false);
        // Starts the banner at zero scale, the same state ShowTimer and ShowText restore before
        // each animation.
        centerImage.transform.localScale = Vector3.zero;
        tpEmojiLocal.ResetToStart();
        tpEmojiRemote.ResetToStart();
        // The local player's pointer arrow stays visible for seven seconds of play.
        _playerArrowTimer = 7f;
    }

    protected override void ScreenDeactivation()
    {
    }

    protected override void InternetConnectionChanged()
    {
    }

    private void Update()
    {
        // worldCamera is null after Clear, which stops bar tracking without touching the lists.
        if (worldCamera != null)
        {
            for (int i = 0; i < healthBars.Count; i++)
            {
                // Relies on healthBars and playerTransforms sharing indexes; the bar sits 3.3
                // world units above the player.
                healthBars[i].rt.anchoredPosition = Functions.WorldToCanvas(worldCamera, this.uiCanvasRT, playerTransforms[i].position + new Vector3(0f, 3.3f, 0f));
                // The damage fill trails at 0.2 of a bar per second, so a drop from 1.0 to 0.6
                // takes two seconds to catch up.
                healthBars[i].lastHealthImage.fillAmount = Mathf.MoveTowards(healthBars[i].lastHealthImage.fillAmount, healthBars[i].healthImage.fillAmount, Time.deltaTime * 0.2f);
            }
        }
        
        if (mainTextTimer > 0)
        {
            mainTextTimer -= Time.deltaTime;

            if (mainTextTimer <= 0)
            {
                centerImage.sprite = startSprites[0];
                centerImage.gameObject.SetActive(false);
            }
        }

        // The timer only crosses zero once, so arrows are hidden a single time rather than every
        // frame.
        if (_playerArrowTimer > 0)
        {
            _playerArrowTimer -= Time.deltaTime;
            if (_playerArrowTimer <= 0f)
            {
                for (int i = 0; i < healthBars.Count; i++)
                {
                    healthBars[i].AnimationArrow.gameObject.SetActive(false);
                }
            }
        }
    }

    public void ExecuteButtonRightDown()
    {
        onButtonPressedRight(true);
    }

    public void ExecuteButtonRightUp()
    {
        onButtonPressedRight(false);
    }

    public void ExecuteButtonLeftDown()
    {
        onButtonPressedLeft(true);
    }

    public void ExecuteButtonLeftUp()
    {
        onButtonPressedLeft(false);
    }

    /// <summary>
    /// playerId is the healthBars index; ids past the end are ignored.
    /// </summary>
    public void SetPlayerAngle(int playerId, string text)
    {
        if (playerId < healthBars.Count)
        {
            healthBars[playerId].angleText.text = text;
        }
    }

    public void ShowTimer(int value)
    {
        // Restarting only on a change lets callers pass the same value every frame without
        // replaying the animation. lastValue starts at -1, so the first 3 always plays.
        if (value != lastValue)
        {
            centerImageTP.StopAllGroups();
            centerImageTP.ResetToStartAllGroups();

            if (value == 3)
            {
                centerImage.sprite = startSprites[0];
                centerImage.gameObject.SetActive(true);
                centerImageTP.Play();
            }
            else if (value == 2)
            {
                centerImage.sprite = startSprites[1];
                centerImage.gameObject.SetActive(true);
                centerImageTP.Play();
            }
            else if (value == 1)
            {
                centerImage.sprite = startSprites[2];
                centerImage.gameObject.SetActive(true);
                centerImageTP.Play();
            }
            else if (value == 0)
            {
                centerImage.sprite = startSprites[3];
                centerImage.gameObject.SetActive(true);
                centerImageTP.Play();
            }
            else
            {
                centerImage.gameObject.SetActive(false);
            }
            centerImage.transform.localScale = Vector3.zero;
        }
        
        // Runs on every call, so the image keeps the pixel size of whichever sprite is current.
        centerImage.SetNativeSize();
        lastValue = value;
    }

    public void ShowText(MatchStatus status)
    {
        // Unlike ShowTimer, this always restarts the banner animation, even for a repeated status.
        centerImageTP.StopAllGroups();
        centerImageTP.ResetToStartAllGroups();


        if (status == MatchStatus.victory)
        {
            centerImage.sprite = endSprites[0];
            centerImage.gameObject.SetActive(true);
            centerImageTP.Play(0, true);
        }
        else if (status == MatchStatus.defeat)
        {
            centerImage.sprite = endSprites[1];
            centerImage.gameObject.SetActive(true);
            centerImageTP.Play(0, true);
        }
        else if (status == MatchStatus.suddenDeath)
        {
            centerImage.sprite = endSprites[2];
            centerImage.gameObject.SetActive(true);
            centerImageTP.Play(0, true);
            centerImageTP.Play(1, true);
        }

        centerImage.transform.localScale = Vector3.zero;
        centerImage.SetNativeSize();
    }

    public void RegisterPlayer(Player player)
    {
        // Each call appends one bar; later lines address it as the last list entry.
        GameObject playerBar = Instantiate(healthBarPrefab, this.healthBarsContainer);
        this.healthBars.Add(playerBar.GetComponent<UiPlayer>());
        // On a custom server the master client colours by PhotonId 1; every other case colours by
        // the local player's id.
        if (NetworkSettings.CUSTOM_SERVER)
        {
            if (PhotonNetwork.isMasterClient)
            {
                if (player.PhotonId == 1)
                {
                    this.healthBars[healthBars.Count - 1].healthImage.color = this.healthBarColors[0];
                    this.healthBars[healthBars.Count - 1].lastHealthImage.color = this.healthBarColorsDamage[0];
                }
                else
                {
                    this.healthBars[healthBars.Count - 1].healthImage.color = this.healthBarColors[1];
                    this.healthBars[healthBars.Count - 1].lastHealthImage.color = this.healthBarColorsDamage[1];
                }
            }
            else
            {
                if (player.PhotonId == GameMaster.GetLocalPlayerPhotonId())
                {
                    this.healthBars[healthBars.Count - 1].healthImage.color = this.healthBarColors[0];
                    this.healthBars[healthBars.Count - 1].lastHealthImage.color = this.healthBarColorsDamage[0];
                }
                else
                {
                    this.healthBars[healthBars.Count - 1].healthImage.color = this.healthBarColors[1];
                    this.healthBars[healthBars.Count - 1].lastHealthImage.color = this.healthBarColorsDamage[1];
                }
            }
        }
        else
        {
            if (player.PhotonId == GameMaster.GetLocalPlayerPhotonId())
            {
                this.healthBars[healthBars.Count - 1].healthImage.color = this.healthBarColors[0];
                this.healthBars[healthBars.Count - 1].lastHealthImage.color = this.healthBarColorsDamage[0];
            }
            else
            {
                this.healthBars[healthBars.Count - 1].healthImage.color = this.healthBarColors[1];
                this.healthBars[healthBars.Count - 1].lastHealthImage.color = this.healthBarColorsDamage[1];
            }
        }

        // Added right after the bar so both lists keep the same index for this player.
        playerTransforms.Add(player.transform);

        // These subscriptions are undone in UnRegister; a player registered twice would get two
        // bars and double handlers.
        player.HealthChangedEvent += OnPlayerHealthChanged;
        player.DoubleDamageChangedEvent += OnPlayerDoubleDamageChanged;
        player.CharacterPowerUp.onPointsChangedEvent += OnPlayerCharacterPUPointsChanged;
        player.SpeedChangedEvent += OnPlayerChangedSpeed;

        // Only the local player's bar shows the pointer arrow, which Update hides when
        // _playerArrowTimer runs out.
        if (player.IsLocal)
        {
            this.healthBars[healthBars.Count - 1].AnimationArrow.gameObject.SetActive(true);
            this.healthBars[healthBars.Count - 1].AnimationArrow.Play();
        }
        else
        {
            this.healthBars[healthBars.Count - 1].AnimationArrow.gameObject.SetActive(false);
        }
    }

    public void UnRegister(Player player)
    {
        for (int i = 0; i < this.playerTransforms.Count; i++)
        {
            // Matches by transform and removes the bar and transform at the same index, keeping
            // the two lists aligned; only the first match is removed.
            if (player.transform == playerTransforms[i])
            {
                Destroy(healthBars[i].gameObject);
                healthBars.RemoveAt(i);
                player.HealthChangedEvent -= OnPlayerHealthChanged;
                player.DoubleDamageChangedEvent -= OnPlayerDoubleDamageChanged;
                player.CharacterPowerUp.onPointsChangedEvent -= OnPlayerCharacterPUPointsChanged;
                player.SpeedChangedEvent -= OnPlayerChangedSpeed;
                playerTransforms.RemoveAt(i);
                break;
            }
        }
    }

    private void OnPlayerHealthChanged(int id, float health)
    {
        // id is used as the healthBars index; out-of-range ids are ignored.
        if (id < healthBars.Count)
        {
            // Copying the old fill into the damage bar first makes it start from the previous
            // value. For health going from 0.8 to 0.5, the damage bar shows 0.8 and then eases
            // down in Update over 1.5 seconds.
            healthBars[id].lastHealthImage.fillAmount = healthBars[id].healthImage.fillAmount;
            healthBars[id].healthImage.fillAmount = health;
        }
    }

    private void OnPlayerChangedSpeed(int id, float speed)
    {
        if (id < healthBars.Count)
        {
            // Truncates to one decimal: 3.47 becomes 34.7, then 34, then 3.4.
            healthBars[id].speedText.text = ((int)(speed * 10f) / 10f).ToString();
        }
    }

    private void OnPlayerDoubleDamageChanged(int id, bool isActive)
    {

    }

    private void OnPlayerCharacterPUPointsChanged(int id, int points)
    {

    }

    public void Clear()
    {
        for (int i = 0; i < healthBars.Count; i++)
        {
            // Destroys the bar objects before the list is emptied, so no bar is left in the scene
            // unreferenced.
            Destroy(healthBars[i].gameObject);
        }
        centerImage.sprite = startSprites[0];
        centerImage.gameObject.SetActive(false);

        healthBars.Clear();
        playerTransforms.Clear();
        // Nulling the camera halts positioning in Update until ScreenActivation finds it again.
        this.worldCamera = null;
    }

    public void ExecuteSendEmoji(int idEmoji)
    {
        // Only sends; the display for either side arrives through ExecuteReceiveEmoji.
        Singleton<PhotonController>.Instance.SendEmoji(idEmoji);
    }

    IEnumerator IE_PlaySound(int idEmoji)
    {
        // The 0.8 second wait delays the sound after the emoji animation starts; ids other than 0
        // to 2 play nothing.
        yield return new WaitForSeconds(0.8f);
        switch (idEmoji)
        {
            case 0:
                {
                    Singleton<AudioManager>.Instance.PlayOneShotSound(AudioManager.SoundType.Emoji1,0,0);
                    break;
                }
            case 1:
                {
                    Singleton<AudioManager>.Instance.PlayOneShotSound(AudioManager.SoundType.Emoji2,0,0);
                    break;
                }
            case 2:
                {
                    Singleton<AudioManager>.Instance.PlayOneShotSound(AudioManager.SoundType.Emoji3,0,0);
                    break;
                }
        }
    }

    public void ExecuteReceiveEmoji(bool local,int idEmoji)
    {
        // local picks which side's image and tween show the emoji. idEmoji indexes emojis and must
        // be within its length.
        if (local)
        {
            spriteEmojiLocal.sprite = emojis[idEmoji];
            tpEmojiLocal.Play();
        }
        else
        {
            spriteEmojiRemote.sprite = emojis[idEmoji];
            tpEmojiRemote.Play();
        }
        StartCoroutine(IE_PlaySound(idEmoji));
    }

    [SerializeField] private Tween.Player tpEmojiLocal;
    [SerializeField] private Tween.Player tpEmojiRemote;
    
    [SerializeField] Image spriteEmojiLocal;
    [SerializeField] Image spriteEmojiRemote;

    [SerializeField] private Sprite[] emojis;

    private float mainTextTimer;
    private float _playerArrowTimer;

    /// <summary>
    /// Starts at -1, which ShowTimer never displays, so any real first value counts as a change.
    /// </summary>
    private int lastValue = -1;
    private Camera worldCamera;

    /// <summary>
    /// Kept parallel with playerTransforms: entry i of each belongs to the same player.
    /// </summary>
    private List<UiPlayer> healthBars = new List<UiPlayer>();
    private List<Transform> playerTransforms = new List<Transform>();
}
