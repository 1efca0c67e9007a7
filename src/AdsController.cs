using UnityEngine;

/// <summary>
/// Rewarded videos: the reward is granted only when the ad service reports the video watched to
/// the end.
/// </summary>
public class AdsController {

    public enum VideoReward {
        oneStamina
    }

    public static readonly AdsController Instance = new AdsController();

    public void ShowRewardedAd(VideoReward reward) {
        Ads.RewardedVideo.Show(result => {
            Debug.Log("Rewarded video " + reward + ": " + result);
            if(result == Ads.ShowResult.Finished) {
                GiveReward(reward);
            }
        });
    }

    /// <summary>
    /// The selected hero is the one the room is set up with, as in the lobby.
    /// </summary>
    private void GiveReward(VideoReward reward) {
        switch(reward) {
            case VideoReward.oneStamina:
                int hero = Singleton<PhotonController>.Instance.roomSettings.Hero;
                Singleton<HeroPreferences>.Instance.heroSettings[hero].AddStamina(1);
                break;
        }
    }
}
