/*
 * Wraps the IronSource agent for banner, rewarded video and interstitial ads, and saves one value,
 * the last ad view time, under the "ads" key through SaveGameManager. Start hooks the reward
 * event, initialises ads with AppKey and asks GameManager whether a banner may show. ShowVideo
 * stores a callback that OnRewardAds runs once when the reward event arrives. Banner show and hide
 * also report the banner state to GameManager. SetData must run before the last-view getter and
 * setter, since mSaveData stays null until then.
 */
using System;
using IRONSOURCE_PACKER;
using RalraLia;
using UnityEngine;

namespace Idle_Knife
{
    public class AdsManager : SingletonMono<AdsManager>, ISaveData
    {
        public enum AdsVideoEndError
        {
            None,
            NotRewarded
        }

        [Serializable]
        public class SaveData
        {
            public long LastTimeViewAds;
        }

        public string AppKey;

        private SaveData mSaveData;
        /// <summary>
        /// Only one video callback is held; a second ShowVideo before a reward replaces the first.
        /// </summary>
        private Action<AdsVideoEndError> mVideoCallback;
        private bool mBannerLoaded;

        public object GetData()
        {
            return mSaveData;
        }

        public void SetData(string data)
        {
            // An empty save, as on a first run, starts with LastTimeViewAds at 0.
            if (string.IsNullOrEmpty(data))
            {
                mSaveData = new SaveData();
            }
            else
            {
                mSaveData = JsonUtility.FromJson<SaveData>(data);
            }
        }

        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("ads", this);
        }

        private void Start()
        {
            IronSourceEventHandler.instance.onRewardAds += OnRewardAds;
            IronSourceEventHandler.instance.InitAds(AppKey);
            SingletonMono<GameManager>.instance.CheckCanShowBanner();
        }

        private void OnRewardAds(IronSourcePlacement placement)
        {
            if (mVideoCallback != null)
            {
                // Cleared before the call, so a repeated reward event does not run it twice and a
                // ShowVideo made inside the callback keeps its own callback.
                var callback = mVideoCallback;
                mVideoCallback = null;
                callback(AdsVideoEndError.None);
            }
        }

        public void ShowBanner()
        {
            // The first call loads the banner through InitBanner; later calls only display the one
            // already loaded.
            if (!mBannerLoaded)
            {
                mBannerLoaded = true;
                IronSourceEventHandler.instance.InitBanner();
            }
            else
            {
                IronSource.Agent.displayBanner();
            }
            SingletonMono<GameManager>.instance.TurnOnBanner(true);
        }

        public void HideBanner()
        {
            IronSource.Agent.hideBanner();
            SingletonMono<GameManager>.instance.TurnOnBanner(false);
        }

        public bool IsVideoAvaiable()
        {
            return IronSource.Agent.isRewardedVideoAvailable();
        }

        public void ShowVideo(Action<AdsVideoEndError> callback)
        {
            mVideoCallback = callback;
            IronSource.Agent.showRewardedVideo();
        }

        public bool IsInterstitialAvaiable()
        {
            return IronSource.Agent.isInterstitialReady();
        }

        public void ShowInterstitial()
        {
            IronSource.Agent.showInterstitial();
        }

        public long GetLastTimeViewAds()
        {
            return mSaveData.LastTimeViewAds;
        }

        public void SetLastTimeViewAds(long ticks)
        {
            mSaveData.LastTimeViewAds = ticks;
        }
    }
}
