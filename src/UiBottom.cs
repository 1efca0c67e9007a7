/*
 * Bottom-bar button handlers: each plays the UI click, then has UiManager hide the current screen
 * and show the Shop or Pub screen.
 */
using UnityEngine;

/// <summary>
/// Bottom bar of the menu.
/// </summary>
public class UiBottom : MonoBehaviour {

    public void ExecuteButtonShop() {
        Singleton<AudioManager>.Instance.PlayUiClick();
        Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Shop, 0f);
    }

    public void ExecuteButtonPub() {
        Singleton<AudioManager>.Instance.PlayUiClick();
        Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Pub, 0f);
    }
}
