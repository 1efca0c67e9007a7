using UnityEngine;

/// <summary>
/// Base of the scene's managers: Instance is the one in the scene, found once and kept.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

    public static T instance;

    public static T Instance {
        get {
            if(instance == null) {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    public static bool IsNull {
        get { return Instance == null; }
    }
}
