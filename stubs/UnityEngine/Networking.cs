// Stand-in for Unity's web requests (UnityEngine.Networking, WWWForm): real HTTP requests that
// complete inside SendWebRequest. The UNITY_WEB_REDIRECT setting (scheme://host:port) replaces the
// scheme, host and port of every URL, so runs reach the portal stand-in on this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }
}

namespace UnityEngine.Networking
{
    public static class WebRedirect
    {
        public static string Apply(string url)
        {
            var target = Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT");
            if (string.IsNullOrEmpty(target) || !Uri.TryCreate(url, UriKind.Absolute, out var u)) return url;
            var t = new Uri(target);
            return new UriBuilder(u) { Scheme = t.Scheme, Host = t.Host, Port = t.Port }.Uri.ToString();
        }
    }

    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        internal virtual void Received() { }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        // Reads the size from a PNG header; the pixels are not decoded.
        internal override void Received()
        {
            // Data that is not PNG, JPEG included, leaves texture null here, while Unity's texture
            // download handler also decodes JPEG.
            if (bytes.Length < 24 || bytes[0] != 137 || bytes[1] != 'P') return;
            int w = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
            int h = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            texture = new Texture2D(w, h);
        }
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string method;
        readonly WWWForm form;
        public string url { get; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        long responseCode;
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        UnityWebRequest(string url, string method, WWWForm form) { this.url = url; this.method = method; this.form = form; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null);
        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, "POST", form);
        internal static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", null) { downloadHandler = new DownloadHandlerTexture() };

        /// <summary>
        /// Unlike Unity, where the request runs in the background and the operation finishes in a
        /// later frame, here the whole request is sent and its body read before this returns, so
        /// the returned operation is already done.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var message = new HttpRequestMessage(method == "POST" ? HttpMethod.Post : HttpMethod.Get, WebRedirect.Apply(url));
                if (form != null) message.Content = new FormUrlEncodedContent(form.fields);
                using var response = client.Send(message);
                responseCode = (long)response.StatusCode;
                downloadHandler.bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                else downloadHandler.Received();
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException || e is TaskCanceledException)
            {
                isNetworkError = true;
                error = e is InvalidOperationException || e is UriFormatException ? "Malformed URL" : "Cannot connect to destination host";
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.GetTexture(uri);
    }
}
