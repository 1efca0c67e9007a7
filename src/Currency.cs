/// <summary>
/// What a price is paid in; video means watching a rewarded ad.
/// </summary>
public enum Currency {
    coins,
    meats,
    video
}
