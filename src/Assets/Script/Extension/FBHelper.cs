/*
 * Wraps the Facebook Unity SDK in static state for startup, login, loading the player's profile
 * and loading profile pictures. Init hands InitCallback to FB.Init. A session restored there takes
 * the same path as a fresh login through Login and AuthCallback: the login callback fires, then
 * getMyFBInfo requests the profile. GetMyFBInfoCallback fills MyFBProfileData, downloads the
 * picture through a Coroutiner coroutine and then fires the profile-loaded callback. Each callback
 * has one write-only slot, so a listener must be assigned before the call that triggers it, and a
 * new assignment replaces the old one.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FBHelper
{
    /// <summary>
    /// The logged-in player's profile, filled field by field by GetMyFBInfoCallback; the public
    /// setter can replace it or set it to null.
    /// </summary>
    private static FBProfileData s_myFBProfileData = new FBProfileData();
    public static FBProfileData MyFBProfileData
    {
        set { s_myFBProfileData = value; }
        get { return s_myFBProfileData; }
    }

    /// <summary>
    /// One listener per event: assigning replaces any earlier listener, and there is no getter.
    /// </summary>
    private static System.Action s_loginSuccessCallback = null;
    public static System.Action LoginSuccessCallback
    {
        set { s_loginSuccessCallback = value; }
    }

    private static System.Action s_loadProfileSuccessCallback = null;
    public static System.Action LoadProfileSuccessCallback
    {
        set { s_loadProfileSuccessCallback = value; }
    }

    private static System.Action s_getLeaderboardCallback = null;
    public static System.Action GetLeaderboardCallback
    {
        set { s_getLeaderboardCallback = value; }
    }

    private static System.Action s_getMyScoreCallback = null;
    public static System.Action GetMyScoreCallback
    {
        set { s_getMyScoreCallback = value; }
    }

    public static bool IsLogin
    {
        get { return FB.IsLoggedIn; }
    }

    /// <summary>
    /// A repeat call after the SDK is initialized only logs an app activation, so InitCallback and
    /// its login path do not run again.
    /// </summary>
    public static void Init()
    {
        if (!FB.IsInitialized)
            FB.Init(InitCallback, OnHideUnity);
        else
            FB.ActivateApp();
    }

    static void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            // A session restored at startup is treated like a new login, but the profile is only
            // fetched again if it has not been loaded yet.
            if (FB.IsLoggedIn)
            {
                Debug.Log("FB Logged in when init");
                if (s_loginSuccessCallback != null)
                    s_loginSuccessCallback();
                // Guards against the public setter having stored null.
                if (MyFBProfileData == null)
                {
                    MyFBProfileData = new FBProfileData();
                }
                if (!MyFBProfileData.IsLoaded)
                {
                    FBHelper.getMyFBInfo();
                }
            }
            FB.LogAppEvent(
                "Start Game"
            );
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Setting Time.timeScale to 0 freezes scaled time while the Facebook overlay covers the game;
    /// 1 resumes it.
    /// </summary>
    static void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    public static void Login()
    {
        var perms = new List<string>() { "public_profile", "email" };
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }

    static void AuthCallback(ILoginResult result)
    {
        // Checks the SDK's login state rather than the result object, so any failed login,
        // including an error, is logged as a cancel.
        if (FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = AccessToken.CurrentAccessToken;
            // Print current access token's User ID
            Debug.Log(aToken.UserId);
            // Print current access token's granted permissions
            foreach (string perm in aToken.Permissions)
            {
                Debug.Log(perm);
            }

            // Fires before the profile request is sent, so listeners cannot yet rely on
            // MyFBProfileData; LoadProfileSuccessCallback marks that point.
            if (s_loginSuccessCallback != null)
                s_loginSuccessCallback();

            getMyFBInfo();
        }
        else
        {
            Debug.Log("User cancelled login");
        }
    }

    public static void getMyFBInfo()
    {
        // Asking for picture with a size makes the response nest the URL as picture.data.url,
        // which DeserializePictureURL reads.
        string query = "/me?fields=id,name,picture.width(128).height(128)";
        FB.API(query, HttpMethod.GET, GetMyFBInfoCallback);
    }

    private static void GetMyFBInfoCallback(IGraphResult result)
    {
        Debug.Log("GetMyFBInfoCallback");

        // On error neither the profile nor the profile-loaded callback is touched.
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);

        object idValue;
        // A missing key leaves that profile field at its previous value.
        if (result.ResultDictionary.TryGetValue("id", out idValue))
        {
            MyFBProfileData.ID = idValue.ToString();
        }

        object nameValue;
        if (result.ResultDictionary.TryGetValue("name", out nameValue))
        {
            MyFBProfileData.Name = nameValue.ToString();
        }

        string url = DeserializePictureURL(result.ResultDictionary);
        MyFBProfileData.ImgUrl = url;
        // The profile callback fires whether or not the download worked; the texture is only
        // replaced on success.
        LoadImgFromURL(url, pictureTexture =>
        {
            if (pictureTexture != null)
                MyFBProfileData.ProfileTexture = pictureTexture;
            if (s_loadProfileSuccessCallback != null)
                s_loadProfileSuccessCallback();
        });
    }

    /// <summary>
    /// Expects the shape {"picture": {"data": {"url": ...}}} and returns null when there is no
    /// "picture" key.
    /// </summary>
    private static string DeserializePictureURL(object userObject)
    {
        var dict = userObject as Dictionary<string, object>;
        object pictureValue;
        if (dict.TryGetValue("picture", out pictureValue))
        {
            var picture = (Dictionary<string, object>)(((Dictionary<string, object>)pictureValue)["data"]);
            return (string)picture["url"];
        }
        return null;
    }
    public static void LoadImgFromURL(string imgURL, System.Action<Texture> callback)
    {
        Coroutiner.StartCoroutine(LoadImgEnumerator(imgURL, callback));
    }

    /// <summary>
    /// The callback is always called exactly once: with null on a download error, otherwise with
    /// the texture. The WWW object is disposed when the coroutine ends.
    /// </summary>
    static IEnumerator LoadImgEnumerator(string imgURL, System.Action<Texture> callback)
    {
        using WWW www = new WWW(imgURL);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError(imgURL + "|" + www.error);
            callback(null);
            yield break;
        }
        callback(www.texture);
    }

    public static bool HavePublishActions
    {
        // && short-circuits, so the access token is not read while logged out.
        get { return FB.IsLoggedIn && (AccessToken.CurrentAccessToken.Permissions as List<string>).Contains("publish_actions"); }
    }

    public static void GetMyScore()
    {
    }

    public static void GetFBProfiePicWithID(string facebookId, System.Action<Texture> callback)
    {
        // Downloads straight from the public picture URL without an SDK Graph call, unlike
        // LoadFriendImgFromID.
        string pictureUrl = "https://graph.facebook.com/v3.1/" + facebookId + "/picture?width=128&height=128";

        Coroutiner.StartCoroutine(LoadImgEnumerator(pictureUrl, callback));

    }

    public static void LoadFriendImgFromID(string userID, System.Action<Texture> callback)
    {
        Debug.Log("DEV - LoadFriendImgFromID " + getPictureQuery(userID));
        // The callback runs only when a texture arrives; on an error or an empty texture it is
        // never called.
        FB.API(getPictureQuery(userID), HttpMethod.GET, (IGraphResult result) => {
            if (result.Error != null)
            {
                Debug.LogError(result.Error + ": for friend " + userID);
                return;
            }
            if (result.Texture == null)
            {
                Debug.Log("LoadFriendImg: No Texture returned");
                return;
            }
            callback(result.Texture);
        });
    }

    private static string getPictureQuery(string pID)
    {
        return "" + pID + "/picture?g&width=120&height=120&redirect=false";
    }

    public static void getFriendList()
    {
        // The response is only logged and nothing is stored.
        FB.API("me/friends", HttpMethod.GET, GetFriendsCallback);
    }

    private static void GetFriendsCallback(IGraphResult result)
    {
        Debug.Log("GetFriendsCallback");

        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);
    }

    public static void ShareTexture(Texture2D texture)
    {
    }
}
