/*
 * Sends game analytics events to GameAnalytics, Facebook and Firebase. Init starts GameAnalytics
 * and Facebook, then asks Firebase to check its dependencies in the background, storing only the
 * resulting status. LateUpdate polls that status and finishes Firebase setup once. Each tracking
 * method always reports to GameAnalytics, to Facebook only when FB reports it is initialized, and
 * to Firebase only after that setup, so events fired earlier reach fewer services.
 */
using System;
using UnityEngine;
using Facebook.Unity;
using GameAnalyticsSDK;
using Firebase;
using Firebase.Analytics;

public class TrackingManager : RalraLia.SingletonMono<TrackingManager> {

    public bool hasInitFireBase = false;
    /// <summary>
    /// Starts at a value other than Available, so LateUpdate does nothing until the dependency
    /// check has finished and succeeded.
    /// </summary>
    public DependencyStatus firebase_dependencyStatus = DependencyStatus.UnavailableOther;

    void Awake () {

    }

    public void Init () {
        Debug.Log ("INIT TRACKING");
        GameAnalytics.Initialize ();
        FBHelper.Init ();

        // The continuation may run off the main thread, so it only records the status; the
        // Firebase calls happen later in LateUpdate.
        FirebaseApp.CheckAndFixDependenciesAsync ().ContinueWith (task => {
            firebase_dependencyStatus = task.Result;
            if (firebase_dependencyStatus == DependencyStatus.Available) {
                Debug.Log ("ALEX - FIREBASE INIT");
            } else {
                Debug.LogError (
                    "Could not resolve all Firebase dependencies: " +
                    firebase_dependencyStatus);
            }
        });
    }

    // When the app starts, check to make sure that we have
    // the required dependencies to use Firebase, and if not,
    // add them if possible.
    void LateUpdate () {
        // The flag makes setup run once, since the status stays Available on every later frame.
        if (!hasInitFireBase && firebase_dependencyStatus == DependencyStatus.Available) {
            hasInitFireBase = true;
            initFirebaseTracking ();
        }
    }
    public void initFirebaseTracking () {
        Debug.Log ("Enabling data collection.");
        FirebaseAnalytics.SetAnalyticsCollectionEnabled (true);

        Debug.Log ("Set user properties.");
        FirebaseAnalytics.SetUserProperty (
        "store",
        "gplay");
        // Set default session duration values.
        FirebaseAnalytics.SetMinimumSessionDuration (new TimeSpan (0, 0, 10));
        // TimeSpan takes hours, minutes and seconds, so the minimum session above is 10 seconds
        // and this timeout is 30 minutes.
        FirebaseAnalytics.SetSessionTimeoutDuration (new TimeSpan (0, 30, 0));
    }
    // PUBLIC
    #region Common
    public void TrackingStartLevel (int iLevel) {
        GameAnalytics.NewProgressionEvent (GAProgressionStatus.Start, "Level", iLevel);
        if (FB.IsInitialized) {
            FB.LogAppEvent ("Start Level", iLevel, null);
        }
    }

    public void TrackingCompleteLevel (int iLevel) {
        GameAnalytics.NewProgressionEvent (GAProgressionStatus.Complete, "Level", iLevel);
        if (FB.IsInitialized) {
            FB.LogAppEvent ("Complete Level", iLevel, null);
        }

        // Firebase gets only these milestone levels: completing level 10 logs finish_level_10,
        // while level 11 reaches only GameAnalytics and Facebook.
        if (iLevel == 1 || iLevel == 3 || iLevel == 10 || iLevel == 50 || iLevel == 100) {
            if (hasInitFireBase) {
                FirebaseAnalytics.LogEvent ("finish_level_" + iLevel.ToString ());
            }
        }
    }

    public void TrackingShowRating () {
        GameAnalytics.NewDesignEvent ("Show Rating");
        if (FB.IsInitialized) {
            FB.LogAppEvent ("Show Rating", null, null);
        }

        if (hasInitFireBase) {
            FirebaseAnalytics.LogEvent ("show_rating");
        }
    }
    #endregion

    #region TimeBoss
    public void TrackingEnterTimeBoss () {
        GameAnalytics.NewDesignEvent ("Enter TimeBoss");
        if (FB.IsInitialized) {
            FB.LogAppEvent ("Enter TimeBoss", null, null);
        }

        if (hasInitFireBase) {
            FirebaseAnalytics.LogEvent ("time_boss_enter");
        }
    }

    public void TrackingWinTimeBoss (float remainTime) {
        // The remaining time becomes the event value, while Firebase below gets a fixed event name
        // with no value.
        GameAnalytics.NewDesignEvent ("Win TimeBoss", remainTime);
        if (FB.IsInitialized) {
            FB.LogAppEvent ("Win TimeBoss", remainTime, null);
        }


        if (hasInitFireBase) {
            FirebaseAnalytics.LogEvent ("time_boss_win");
        }
    }

    public void TrackingLoseTimeBoss (float remainHP) {
        GameAnalytics.NewDesignEvent ("Lose TimeBoss", remainHP);

        if (FB.IsInitialized) {
            FB.LogAppEvent ("Lose TimeBoss", remainHP, null);
        }

        if (hasInitFireBase) {
            // The health value is part of the Firebase event name, so each distinct value produces
            // a separate event name.
            FirebaseAnalytics.LogEvent ("time_boss_lose_" + remainHP.ToString ());
        }
    }
    #endregion

    #region booster
    public void TrackingUseBooster (string eBoosterType) {
        // Each use counts as 1, and the booster name is part of the event name rather than its
        // value.
        GameAnalytics.NewDesignEvent ("Use Booster " + eBoosterType, 1);

        if (FB.IsInitialized) {
            FB.LogAppEvent ("Use Booster " + eBoosterType, 1f, null);
        }

        if (hasInitFireBase) {
            FirebaseAnalytics.LogEvent ("use_booster_" + eBoosterType);
        }
    }

    #endregion

    public void sendTracking (string sTrackingName, int iValue = 1) {
        Debug.Log ("ALEX - sendTracking " + sTrackingName + "|" + iValue.ToString ());
        GameAnalytics.NewDesignEvent (sTrackingName, iValue); // GA ONLY ACCPEP FLOAT TYPE
        if (FB.IsInitialized) {
            FB.LogAppEvent (sTrackingName, iValue, null);
        }

        if (hasInitFireBase) {
            // Firebase gets a lowercase, underscore-joined name, for example Open Shop becomes
            // open_shop, and the value goes in a parameter named value.
            var sKeyForFirebase = sTrackingName.Replace (" ", "_").ToLower ();
            FirebaseAnalytics.LogEvent (sKeyForFirebase, "value", iValue);
        }
    }
}
