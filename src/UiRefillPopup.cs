using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stamina details of the selected hero: stamina, its fill, and the time until the next point
/// comes back (counting down while shown).
/// </summary>
public class UiRefillPopup : MonoBehaviour {

    [SerializeField] private Text staminaText = null;
    [SerializeField] private Image staminaFill = null;
    [SerializeField] private Text refillTimeText = null;

    private UiManager.Screens openedFrom;

    /// <summary>
    /// The screen the popup opens from says whose hero it shows: the room's hero in the Lobby,
    /// the Play screen's selection otherwise.
    /// </summary>
    public void Init(UiManager.Screens screen) {
        openedFrom = screen;
        Refresh();
    }

    private void Update() {
        Refresh();
    }

    public void Refresh() {
        HeroSettings hero = Singleton<HeroPreferences>.Instance.heroSettings[SelectedHero()];
        int max = hero.GetUpgradeMaxStaminaValue();

        staminaText.text = string.Format("{0}/{1}", hero.stamina, max);
        staminaFill.fillAmount = hero.stamina / (float)max;

        if (hero.stamina >= max) {
            refillTimeText.text = "FULL";
        } else {
            TimeSpan left = hero.staminaRefillTime - DateTime.UtcNow;
            if (left < TimeSpan.Zero) {
                left = TimeSpan.Zero;
            }
            refillTimeText.text = string.Format("{0:00}:{1:00}", (int)left.TotalMinutes, left.Seconds);
        }
    }

    private int SelectedHero() {
        if (openedFrom == UiManager.Screens.Lobby) {
            return Singleton<PhotonController>.Instance.roomSettings.Hero;
        }
        return Singleton<UiManager>.Instance.screenPlay.selectedHero;
    }
}
