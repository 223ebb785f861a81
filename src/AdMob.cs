/*
 * Wraps the ad network's banner, two interstitials and rewarded video behind one static Instance.
 * InitIDs creates the banner and interstitials only while Preferences.HasAds is true, but always
 * creates the video. Each Show checks HasAds again and reloads after showing. A rewarded video
 * remembers which kind was asked for and calls Game's matching handler when the reward arrives.
 */
using AdNetwork;
using UnityEngine;

/// <summary>
/// The banner, the two interstitials (int1 and the static int2) and the rewarded video, with the
/// unit ids that Game.Request fetched. Banner and interstitials only while the player has ads.
/// </summary>
public class AdMob
{
    public static AdMob Instance;

    private Banner banner;
    private Interstitial interstitial;
    private Interstitial staticInterstitial;
    private RewardedVideo video;
    private int videoKind;

    public AdMob()
    {
        // Each new AdMob replaces the static Instance.
        Instance = this;
    }

    public void InitIDs(string bannerId, string int1, string int2, string videoId)
    {
        if (Preferences.HasAds())
        {
            banner = new Banner(bannerId);
            banner.Show();
            interstitial = new Interstitial(int1);
            interstitial.Load();
            staticInterstitial = new Interstitial(int2);
            staticInterstitial.Load();
        }
        video = new RewardedVideo(videoId);
        // Each time the video reports loaded, Game's video button reappears; ShowRewardBasedVideo
        // hides it again.
        video.Loaded += () => Game.Instance.VideoAdsButton.SetActive(true);
        video.Rewarded += OnVideoRewarded;
        video.Load();
    }

    public void ShowInterstitial()
    {
        Show(interstitial);
    }

    public void ShowStaticInterstitial()
    {
        Show(staticInterstitial);
    }

    private void Show(Interstitial ad)
    {
        // HasAds is checked again because ads may be removed after InitIDs. The ad is null if
        // InitIDs ran without ads.
        if (Preferences.HasAds() && ad != null && ad.IsLoaded())
        {
            ad.Show();
            ad.Load();
        }
    }

    /// <summary>
    /// Kind 1: coins, 2: double coins in this game, 3: revive.
    /// </summary>
    public void ShowRewardBasedVideo(int kind)
    {
        if (IsRewardedVideoLoaded())
        {
            // Set before Show, because the Rewarded handler reads it. Kinds other than 1 to 3
            // grant nothing.
            videoKind = kind;
            Game.Instance.VideoAdsButton.SetActive(false);
            video.Show();
            video.Load();
        }
    }

    private void OnVideoRewarded()
    {
        if (videoKind == 1)
        {
            Game.Instance.OnRewardedVideo1Watched();
        }
        else if (videoKind == 2)
        {
            Game.Instance.OnRewardedVideo2Watched();
        }
        else if (videoKind == 3)
        {
            Game.Instance.OnRewardedVideo3Watched();
        }
    }

    public bool IsRewardedVideoLoaded()
    {
        return video != null && video.IsLoaded();
    }

    public void LoadVideo()
    {
        if (video != null)
        {
            video.Load();
        }
    }

    public void RemoveBanner()
    {
        if (banner != null)
        {
            banner.Hide();
            banner = null;
        }
    }
}
