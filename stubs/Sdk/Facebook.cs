// Stand-in for the Facebook SDK (Facebook.Unity): init, read-permission login of a local stand-in user, the
// Graph "/me" query answered from that user (picture: a blank file:// image shipped beside the build; any
// other query answers an error) and app events recorded in FB.LoggedAppEvents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        UnityEngine.Texture Texture { get; }
    }

    internal sealed class Result(string error, Dictionary<string, object> dict) : ILoginResult, IGraphResult
    {
        public string Error => error;
        public string RawResult { get; } = JsonSerializer.Serialize(dict);
        public IDictionary<string, object> ResultDictionary => dict;
        /// <summary>
        /// Always null in this stub, even for picture queries, unlike the SDK, which fills it when
        /// the response is an image.
        /// </summary>
        public UnityEngine.Texture Texture => null;

        public static Result Fail(string message) => new Result(message,
            new Dictionary<string, object> { ["error"] = new Dictionary<string, object> { ["message"] = message } });
    }

    public sealed record AppEventRecord(string Name, float? ValueToSum, Dictionary<string, object> Parameters);

    public class AccessToken(string userId, List<string> permissions)
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId => userId;
        public IEnumerable<string> Permissions => permissions;
    }

    public static class FB
    {
        public const string LocalUserId = "100000000000777", LocalUserName = "Local Player";
        // every app event received, in order (ActivateApp logs "fb_mobile_activate_app")
        public static readonly List<AppEventRecord> LoggedAppEvents = new List<AppEventRecord>();
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// Initialization completes at once in this stub, calling onInitComplete before returning
        /// and ignoring onHideUnity, unlike the SDK, where it completes later and onHideUnity is
        /// called when Facebook content covers the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => LogAppEvent("fb_mobile_activate_app");

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            LoggedAppEvents.Add(new AppEventRecord(logEvent, valueToSum, parameters));
        }

        /// <summary>
        /// Logs in at once as the local user with every requested permission granted and no dialog,
        /// unlike the SDK, where the player sees a login dialog and may cancel or decline
        /// permissions.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!IsInitialized)
            {
                callback?.Invoke(Result.Fail("FB.Init() has not been called"));
                return;
            }
            var granted = (permissions ?? new string[0]).Distinct().ToList();
            AccessToken.CurrentAccessToken = new AccessToken(LocalUserId, granted);
            callback?.Invoke(new Result(null, new Dictionary<string, object>
            {
                ["user_id"] = LocalUserId,
                ["granted_permissions"] = string.Join(",", granted),
            }));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            callback?.Invoke(Graph(query ?? string.Empty, method));
        }

        private static Result Graph(string query, HttpMethod method)
        {
            string[] parts = query.Split('?', 2);
            if (parts[0].Trim('/') != "me" || method != HttpMethod.GET)
                return Result.Fail("(#803) Unsupported " + method + " request: " + query);
            if (!IsLoggedIn)
                return Result.Fail("An active access token must be used to query information about the current user.");
            string fields = Regex.Match(parts.Length > 1 ? parts[1] : string.Empty, @"(?:^|&)fields=([^&]*)").Groups[1].Value;
            var user = new Dictionary<string, object>();
            // fields are comma separated; commas inside modifiers such as picture.type(large){url,width} are not separators
            foreach (string field in Regex.Split(fields == string.Empty ? "id,name" : Uri.UnescapeDataString(fields), @",(?![^({]*[)}])"))
            {
                string name = Regex.Match(field.Trim(), @"^\w+").Value;
                if (name == "id")
                    user["id"] = LocalUserId;
                else if (name == "name")
                    user["name"] = LocalUserName;
                else if (name == "picture")
                    user["picture"] = new Dictionary<string, object>
                    {
                        ["data"] = new Dictionary<string, object>
                        {
                            ["is_silhouette"] = true,
                            ["url"] = new Uri(Path.Combine(AppContext.BaseDirectory, "blank_profile.png")).AbsoluteUri,
                        },
                    };
                else
                    return Result.Fail("(#100) Tried accessing nonexisting field (" + name + ") on node type (User)");
            }
            return new Result(null, user);
        }
    }
}
