// Stand-in for Unity: WWW and UnityEngine.Networking.UnityWebRequest, doing real http and file:// requests
// in the background. The stand-in's network reaches this machine only: a host name is looked up in the hosts
// file alone (never asked of a name server) and must point at a loopback address; nothing is reached when the
// host has switched the network off (Application.internetReachability).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs each request on a thread-pool task, counting it in Engine.PendingRequests until its
    /// callback has returned, and hands that callback the body bytes (null when nothing was read)
    /// and an error string. WWW and UnityWebRequest only store what the callback gives them and
    /// then set their done flags, so their results appear from another thread.
    /// </summary>
    internal static class Http
    {
        static readonly HttpClient sClient = new HttpClient();

        static bool IsThisMachine(string host)
        {
            if (host == "localhost") return true;
            if (IPAddress.TryParse(host, out var ip)) return IPAddress.IsLoopback(ip);
            foreach (var line in File.Exists("/etc/hosts") ? File.ReadAllLines("/etc/hosts") : new string[0])
            {
                var parts = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1 && Array.IndexOf(parts, host, 1) > 0) return IPAddress.TryParse(parts[0], out ip) && IPAddress.IsLoopback(ip);
            }
            return false;
        }

        internal static void Start(string url, int timeoutSeconds, Action<byte[], string> done)
        {
            bool offline = Application.internetReachability == NetworkReachability.NotReachable;
            Interlocked.Increment(ref Engine.PendingRequests);
            Task.Run(async () =>
            {
                byte[] data = null;
                string error = null;
                try
                {
                    var uri = new Uri(url);
                    if (uri.IsFile)
                    {
                        data = File.ReadAllBytes(uri.LocalPath);
                    }
                    else
                    {
                        if (offline || !IsThisMachine(uri.Host)) throw new Exception("Cannot resolve destination host");
                        using (var cts = new CancellationTokenSource(timeoutSeconds > 0 ? timeoutSeconds * 1000 : Timeout.Infinite))
                        {
                            var response = await sClient.GetAsync(uri, cts.Token);
                            data = await response.Content.ReadAsByteArrayAsync();
                            if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)response.StatusCode;
                        }
                    }
                }
                catch (Exception e)
                {
                    error = e is OperationCanceledException ? "Request timeout" : e.Message;
                }
                done(data, error);
                Interlocked.Decrement(ref Engine.PendingRequests);
            });
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool mDone;
        byte[] mBytes;
        Texture2D mTexture;
        public readonly string url;

        public WWW(string url)
        {
            this.url = url;
            Http.Start(url, 0, (data, error) => { mBytes = data; this.error = error; mDone = true; });
        }

        public bool isDone { get { return mDone; } }
        public string error { get; private set; }
        public string text { get { return mBytes == null ? "" : System.Text.Encoding.UTF8.GetString(mBytes); } }
        // an image is kept as a blank texture named after where it came from
        public Texture2D texture { get { return mTexture ?? (mTexture = new Texture2D { name = url }); } }
        public override bool keepWaiting { get { return !mDone; } }
        public void Dispose() { mBytes = null; }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] mData;
        public byte[] data { get { return mData; } }
        public string text { get { return mData == null ? "" : System.Text.Encoding.UTF8.GetString(mData); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : System.IDisposable
    {
        public readonly string url;
        public int timeout;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public void Dispose() { downloadHandler.mData = null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Http.Start(url, timeout, (data, err) =>
            {
                downloadHandler.mData = data;
                error = err;
                isNetworkError = err != null && data == null;
                isHttpError = err != null && data != null;
                op.mDone = true;
            });
            return op;
        }
    }
}
