/*
 * Bridges the IronSource ad SDK's static callbacks into a Unity singleton and passes
 * rewarded-video grants on to game code through its own events. Start attaches handlers for
 * rewarded video and interstitial callbacks, InitAds starts the SDK with an app id and requests
 * the first interstitial, and InitBanner shows a bottom banner. Closing an interstitial or failing
 * to load one triggers a new load request.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IRONSOURCE_PACKER
{
    public class IronSourceEventHandler : Singleton_Template<IronSourceEventHandler>
    {
        public delegate void OnRewardAds(IronSourcePlacement obj);
        /// <summary>
        /// Raised with the placement the SDK reports when a rewarded video grants its reward, so
        /// listeners can read which reward to give.
        /// </summary>
        public event OnRewardAds onRewardAds;

        public delegate void OnAdsSkipped();
        public event OnAdsSkipped onAdsSkipped;

        public delegate void OnRewardAdsClosed();
        public event OnRewardAdsClosed onRewardAdsClosed;

        /// <summary>
        /// Handlers are attached when Unity calls Start, so callbacks fired before that point reach
        /// none of them.
        /// </summary>
        void Start()
        {
            //Add Rewarded Video Events
            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent += IronSourceEvents_onRewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += IronSourceEvents_onRewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += IronSourceEvents_onRewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += IronSourceEvents_onRewardedVideoAdShowFailedEvent;

            //Add Interstitial Events
            IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
            IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
            IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
            IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
            IronSourceEvents.onInterstitialAdRewardedEvent += InterstitialAdRewardedEvent;
            IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        }

        public void InitAds(string sAppId)
        {
            IronSource.Agent.reportAppStarted();
            // Client-side callbacks make the SDK report rewards on the device, which is what
            // drives the rewarded handler below.
            IronSourceConfig.Instance.setClientSideCallbacks(true);
            IronSource.Agent.validateIntegration();

            // Banner is among the ad units started here, and InitBanner loads a banner unit.
            IronSource.Agent.init(sAppId, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.OFFERWALL, IronSourceAdUnits.BANNER);

            // Requests the first interstitial; later requests come from the close and load-failure
            // handlers.
            IronSource.Agent.loadInterstitial();
        }

        public void InitBanner()
        {
            IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);
            IronSource.Agent.displayBanner();
        }

        void IronSourceEvents_onRewardedVideoAdShowFailedEvent(IronSourceError obj)
        {

        }

        void IronSourceEvents_onRewardedVideoAdRewardedEvent(IronSourcePlacement obj)
        {
            Debug.Log("ZENNOREL - SHOW REWARD AD 3");
            // Something must subscribe to onRewardAds before a reward arrives, because invoking an
            // event with no subscribers throws a NullReferenceException.
            onRewardAds(obj);
        }

        void IronSourceEvents_onRewardedVideoAdEndedEvent()
        {

        }

        void IronSourceEvents_onRewardedVideoAdStartedEvent()
        {

        }

        void RewardedVideoAvailabilityChangedEvent(bool available)
        {
        }

        void RewardedVideoAdOpenedEvent()
        {
        }
        void RewardedVideoAdClosedEvent()
        {
            Debug.Log("ZENNOREL - SHOW REWARD AD 4");
        }

        void InterstitialAdOpenedEvent()
        {
        }

        void InterstitialAdClosedEvent()
        {
            Debug.Log("ADS LOAD INTERS");
            // Requests the next interstitial as soon as the current one closes.
            IronSource.Agent.loadInterstitial();
        }

        void InterstitialAdShowSucceededEvent()
        {
        }

        void InterstitialAdRewardedEvent()
        {
        }

        void InterstitialAdReadyEvent()
        {
        }

        void InterstitialAdLoadFailedEvent(IronSourceError ex)
        {
            Debug.Log("ADS RELOAD INTERS");
            // Retries right away, with no delay or attempt limit, so each failure leads straight
            // to another load request.
            IronSource.Agent.loadInterstitial();
        }
    }
}
