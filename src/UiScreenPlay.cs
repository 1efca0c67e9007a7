using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Play screen: the carousel picks the hero, the Play button starts a match with it.
/// </summary>
public class UiScreenPlay : UiScreen {

    [SerializeField] private Text heroName = null;
    [SerializeField] private Text heroStamina = null;

    [SerializeField] private int bet = 100;
    // The rank each arena needs, by arena index; arena 0 is open from the start.
    [SerializeField] private int[] arenaRanks = { 0 };

    public int selectedHero { get; private set; }

    protected override void ScreenActivation() {
        SelectHero(ListPositionCtrl.Instance.selected);
    }

    public void SelectHero(int hero) {
        selectedHero = hero;
        ShowHero();
    }

    /// <summary>
    /// A hero not owned, out of stamina, or a stake the player can't cover starts nothing. A
    /// player who has not played a match yet plays the first one offline.
    /// </summary>
    public void ExecutePlay() {
        HeroSettings hero = Singleton<HeroPreferences>.Instance.heroSettings[selectedHero];
        if (!hero.isBought || hero.stamina <= 0 || Singleton<GameSettings>.Instance.saveData.player.coins < bet) {
            Singleton<AudioManager>.Instance.PlayUiOneShotSound(AudioManager.SoundType.NoMoney);
            return;
        }
        Singleton<AudioManager>.Instance.PlayUiClick();

        PhotonController.RoomSettings settings = new PhotonController.RoomSettings();
        settings.Hero = selectedHero;
        settings.CharacterPowerUpType = hero.specialType;
        settings.CharacterModelType = hero.modelType;
        settings.Bet = bet;
        settings.Arena = UnlockedArena();

        NetworkSettings.OFFLINE_MODE = Singleton<GameSettings>.Instance.saveData.stats.matchesPlayed == 0;
        Singleton<PhotonController>.Instance.Connect(settings);

        Singleton<UiManager>.Instance.screenLobby.PrepareLobby();
        Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Lobby, 0f);
    }

    /// <summary>
    /// The last arena whose rank the player has reached.
    /// </summary>
    private int UnlockedArena() {
        int rank = Singleton<RankPreferences>.Instance.CurrentRank();
        int arena = 0;
        for (int i = 0; i < arenaRanks.Length; i++) {
            if (arenaRanks[i] <= rank) {
                arena = i;
            }
        }
        return arena;
    }

    private void ShowHero() {
        HeroSettings hero = Singleton<HeroPreferences>.Instance.heroSettings[selectedHero];
        heroName.text = hero.name;
        heroStamina.text = string.Format("{0}/{1}", hero.stamina, hero.GetUpgradeMaxStaminaValue());
    }
}
