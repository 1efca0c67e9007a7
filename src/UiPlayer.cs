using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player's health bar over the match (the health-bar prefab): UiScreenGame places it above
/// its player and fills the images.
/// </summary>
public class UiPlayer : MonoBehaviour {

    public RectTransform rt;
    public Image healthImage;
    public Image lastHealthImage;
    public Text angleText;
    public Text speedText;
    public AnimationArrow AnimationArrow;
}
