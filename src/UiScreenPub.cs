using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pub, where the carousel's hero is looked at, bought and upgraded.
/// </summary>
public class UiScreenPub : UiScreen {

    [SerializeField] private Text heroName = null;

    private int selectedHero;

    protected override void ScreenActivation() {
        SelectHero(ListPositionCtrl.Instance.selected);
    }

    public void SelectHero(int hero) {
        selectedHero = hero;
        heroName.text = Singleton<HeroPreferences>.Instance.heroSettings[hero].name;
    }

    public void ExecuteBuy() {
        Singleton<HeroPreferences>.Instance.heroSettings[selectedHero].Buy();
    }

    /// <summary>
    /// type: 0 health, 1 stamina, 2 attack, 3 damage.
    /// </summary>
    public void ExecuteUpgrade(int type) {
        Singleton<HeroPreferences>.Instance.heroSettings[selectedHero].Upgrade(type);
    }
}
