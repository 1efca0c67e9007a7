using UnityEngine;

/// <summary>
/// Base of the menu screens. UiManager shows a screen with Activate and hides it with Deactivate;
/// the screens react in the protected hooks. Screens whose content is only in the scene (Options,
/// Shop, Player, PlayerTree) are plain UiScreen objects.
/// </summary>
public class UiScreen : MonoBehaviour {

    public virtual void GoBack() {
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
