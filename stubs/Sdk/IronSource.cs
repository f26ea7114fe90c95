// Stand-in for the IronSource ads SDK (global namespace): after init a rewarded video is always available and
// is watched to the end at once; loadInterstitial makes one ready and showing it uses it up; the banner shows
// and hides. State and counters are public statics on IronSource for tests.
using System;
using System.Linq;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo", INTERSTITIAL = "interstitial", OFFERWALL = "offerwall", BANNER = "banner";
}

public enum IronSourceBannerPosition { TOP = 1, BOTTOM = 2 }

public class IronSourceBannerSize(string description)
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");
    public override string ToString() => description;
}

public class IronSourcePlacement(string placementName)
{
    public override string ToString() => placementName;
}

public class IronSourceError(int code, string description)
{
    public override string ToString() => code + " : " + description;
}

public class IronSourceConfig
{
    public static IronSourceConfig Instance { get; } = new IronSourceConfig();
    public bool ClientSideCallbacks { get; private set; }
    public void setClientSideCallbacks(bool status) => ClientSideCallbacks = status;
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdStartedEvent, onRewardedVideoAdEndedEvent,
        onRewardedVideoAdClosedEvent, onInterstitialAdReadyEvent, onInterstitialAdOpenedEvent,
        onInterstitialAdShowSucceededEvent, onInterstitialAdClosedEvent, onInterstitialAdRewardedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent, onInterstitialAdLoadFailedEvent;

    internal static void RewardedAvailable() => onRewardedVideoAvailabilityChangedEvent?.Invoke(true);
    internal static void RewardedShowFailed(IronSourceError error) => onRewardedVideoAdShowFailedEvent?.Invoke(error);
    internal static void InterstitialReady() => onInterstitialAdReadyEvent?.Invoke();

    internal static void RewardedWatched(IronSourcePlacement placement)
    {
        onRewardedVideoAdOpenedEvent?.Invoke();
        onRewardedVideoAdStartedEvent?.Invoke();
        onRewardedVideoAdEndedEvent?.Invoke();
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
        onRewardedVideoAdClosedEvent?.Invoke();
    }

    internal static void InterstitialWatched()
    {
        onInterstitialAdOpenedEvent?.Invoke();
        onInterstitialAdShowSucceededEvent?.Invoke();
        onInterstitialAdClosedEvent?.Invoke();
    }
}

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();
    public static string[] InitializedAdUnits { get; private set; } = new string[0];
    public static bool AppStartedReported { get; private set; }
    public static bool InterstitialReady { get; private set; }
    public static bool BannerLoaded { get; private set; }
    public static bool BannerShown { get; private set; }
    public static IronSourceBannerPosition BannerPosition { get; private set; }
    public static int InterstitialsShown { get; private set; }
    public static int RewardedVideosShown { get; private set; }

    private static bool Has(string adUnit)
    {
        if (!InitializedAdUnits.Contains(adUnit))
            UnityEngine.Debug.LogError("IronSource: " + adUnit + " used before init");
        return InitializedAdUnits.Contains(adUnit);
    }

    public void reportAppStarted() => AppStartedReported = true;
    public void validateIntegration() => UnityEngine.Debug.Log("IronSource: integration valid (stand-in network, no adapters)");

    public void init(string appKey, params string[] adUnits)
    {
        if (string.IsNullOrEmpty(appKey))
        {
            UnityEngine.Debug.LogError("IronSource: init without an app key");
            return;
        }
        InitializedAdUnits = InitializedAdUnits.Union(adUnits).ToArray();
        if (adUnits.Contains(IronSourceAdUnits.REWARDED_VIDEO))
            IronSourceEvents.RewardedAvailable();
    }

    /// <summary>
    /// Availability here depends only on init, unlike the SDK, which reports it from ads actually
    /// loaded.
    /// </summary>
    public bool isRewardedVideoAvailable() => InitializedAdUnits.Contains(IronSourceAdUnits.REWARDED_VIDEO);

    /// <summary>
    /// The whole video plays out at once in this stub: every rewarded callback from opened to
    /// closed fires inside this call, unlike the SDK, where they arrive while and after the ad
    /// plays.
    /// </summary>
    public void showRewardedVideo()
    {
        if (!isRewardedVideoAvailable())
        {
            IronSourceEvents.RewardedShowFailed(new IronSourceError(509, "Show Fail - No ads to show"));
            return;
        }
        RewardedVideosShown++;
        IronSourceEvents.RewardedWatched(new IronSourcePlacement("DefaultRewardedVideo"));
    }

    /// <summary>
    /// The interstitial is ready at once in this stub and its ready event fires inside this call,
    /// unlike the SDK, which loads it asynchronously.
    /// </summary>
    public void loadInterstitial()
    {
        if (Has(IronSourceAdUnits.INTERSTITIAL))
        {
            InterstitialReady = true;
            IronSourceEvents.InterstitialReady();
        }
    }

    public bool isInterstitialReady() => InterstitialReady;

    public void showInterstitial()
    {
        if (!InterstitialReady)
        {
            UnityEngine.Debug.LogError("IronSource: showInterstitial with none loaded");
            return;
        }
        InterstitialReady = false;
        InterstitialsShown++;
        IronSourceEvents.InterstitialWatched();
    }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        // The banner counts as loaded and shown at once in this stub, while the SDK loads it
        // asynchronously.
        BannerLoaded = BannerShown = Has(IronSourceAdUnits.BANNER);
        BannerPosition = position;
    }

    public void displayBanner() => BannerShown = BannerLoaded;
    public void hideBanner() => BannerShown = false;
}
