using UnityEngine;

/// <summary>
/// Whether the device has a network connection, as the platform reports it.
/// </summary>
public static class InternetConnectionStatus {

    public static bool IsInternetConnection() {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
}
