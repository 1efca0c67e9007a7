using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pub, where the carousel's hero is looked at (bought and upgraded through the scene's buttons).
/// </summary>
public class UiScreenPub : UiScreen {

    [SerializeField] private Text heroName = null;

    public void SelectHero(int hero) {
        heroName.text = Singleton<HeroPreferences>.Instance.heroSettings[hero].name;
    }
}
