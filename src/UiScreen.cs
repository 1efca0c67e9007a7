using UnityEngine;

/// <summary>
/// Base of the menu screens. UiManager shows a screen with Activate and hides it with Deactivate;
/// the screens react in the protected hooks. Screens whose content is only in the scene (Options,
/// Shop, Player, PlayerTree) are plain UiScreen objects.
/// </summary>
public class UiScreen : MonoBehaviour {

    /// <summary>
    /// Back (the back key or a scene's back button) returns to the Play screen.
    /// </summary>
    public virtual void GoBack() {
        Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Play, 0f);
    }

    /// <summary>
    /// The object is active before ScreenActivation runs, so the hook may start coroutines.
    /// </summary>
    public void Activate() {
        gameObject.SetActive(true);
        ScreenActivation();
    }

    public void Deactivate() {
        ScreenDeactivation();
        gameObject.SetActive(false);
    }

    public void NotifyInternetConnectionChanged() {
        InternetConnectionChanged();
    }

    protected virtual void ScreenActivation() {
    }

    protected virtual void ScreenDeactivation() {
    }

    protected virtual void InternetConnectionChanged() {
    }
}
