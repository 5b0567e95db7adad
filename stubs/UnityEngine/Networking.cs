// Stand-in for UnityEngine.Networking.UnityWebRequest: http(s) through HttpClient, a plain or
// file:// path read from disk. A request is done on the frame after it was sent.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public UnityWebRequestAsyncOperation() { doneFrame = int.MaxValue; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Requests time out after 20 seconds in this stub, while Unity's UnityWebRequest.timeout
        /// defaults to 0, which means no timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public ulong downloadedBytes { get; private set; }
        int doneFrame = int.MaxValue;
        Task task;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        /// <summary>
        /// Null gives an empty string here, and a space becomes %20, whereas Unity's EscapeURL
        /// encodes a space as '+'.
        /// </summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");

        public bool isDone => task != null && task.IsCompleted && Scene.frame >= doneFrame;
        public bool isNetworkError => isDone && result == Result.ConnectionError;
        public bool isHttpError => isDone && result == Result.ProtocolError;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            doneFrame = Scene.frame + 1;
            task = url.StartsWith("http://") || url.StartsWith("https://") ? Task.Run(Http) : Task.Run(ReadFile);
            Player.pending.Add(task);
            return new UnityWebRequestAsyncOperation { request = this, doneFrame = doneFrame };
        }

        async Task Http()
        {
            try
            {
                using var response = await client.GetAsync(url);
                var body = await response.Content.ReadAsByteArrayAsync();
                responseCode = (long)response.StatusCode;
                downloadHandler.data = body;
                downloadedBytes = (ulong)body.Length;
                if (response.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
        }

        void ReadFile()
        {
            var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            try
            {
                downloadHandler.data = File.ReadAllBytes(path);
                downloadedBytes = (ulong)downloadHandler.data.Length;
                responseCode = 200;
                result = Result.Success;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
        }

        /// <summary>
        /// This is empty in this stub, so a sent request keeps running, unlike Unity, where Dispose
        /// releases the request's resources.
        /// </summary>
        public void Dispose() { }
    }
}
