// Stands in for the Unity engine: UnityEngine.Networking (UnityWebRequest and its handlers), real HTTP through HttpClient, finished inside the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        /// <summary>
        /// This stays at 0.5 until the request is done and then reads 1, unlike Unity, which
        /// reports the request's actual progress as it runs.
        /// </summary>
        public override float progress => webRequest.isDone ? 1f : 0.5f;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        const int longestWaitSeconds = 30;   // the longest one frame waits on a request; a longer one is waited on again the next frame

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders;
        Task<(long code, byte[] body, Dictionary<string, string> headers)> sending;
        CancellationTokenSource cancel;
        DateTime waitEnd;
        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>
        /// Nothing in this stub reads certificateHandler, so ValidateCertificate is never called,
        /// unlike Unity, which asks the handler to accept or reject the server certificate on HTTPS
        /// requests.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// Nothing in this stub reads redirectLimit. Redirects are followed as the shared
        /// HttpClient allows, unlike Unity, which stops after this many redirects and reports an
        /// error.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError || result == Result.DataProcessingError;
        public bool isHttpError => result == Result.ProtocolError;
        public bool isModifiable => sending == null;
        /// <summary>
        /// This reads 0 until the request is done and then 1, with nothing in between. Unity
        /// reports partial progress while data arrives.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes => isDone && uploadHandler?.data != null ? (ulong)uploadHandler.data.Length : 0;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri.AbsoluteUri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData));
        /// <summary>
        /// postData is sent as its raw UTF-8 bytes without escaping, unlike Unity, which
        /// URL-escapes the string before encoding it.
        /// </summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : System.Text.Encoding.UTF8.GetBytes(postData))
            { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData)) { contentType = contentType });
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var h in formData.headers) request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+").ToLowerInvariantEscapes();
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));

        public void SetRequestHeader(string name, string value)
        {
            if (!isModifiable) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            requestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out string v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders?.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            sending = Send(cancel.Token);
            EngineHost.webRequests.Add(Complete);
            return operation;
        }
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (isDone || sending == null) return;
            cancel.Cancel();
            Finish(Result.ConnectionError, "Request aborted");
        }

        /// <summary>The hosts setting ($GAME_HOSTS, "HOST=ADDRESS:PORT ..."): a request to such a host goes to that address on this machine, over plain HTTP, with its path and query (where a stand-in serves an outside site).</summary>
        static Uri Mapped(Uri uri)
        {
            foreach (string entry in (Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                if (entry.StartsWith(uri.Host + "=", StringComparison.OrdinalIgnoreCase))
                    return new Uri("http://" + entry.Substring(uri.Host.Length + 1) + uri.PathAndQuery);
            return uri;
        }

        async Task<(long, byte[], Dictionary<string, string>)> Send(CancellationToken token)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring(5).TrimStart('/'));
                if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) path = "/" + path;
                return (0, await File.ReadAllBytesAsync(path, token), new Dictionary<string, string>());
            }
            var uriValue = Mapped(new Uri(url));
            var message = new HttpRequestMessage(new HttpMethod(method), uriValue);
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                string contentType = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }
            foreach (var h in requestHeaders)
                if (!string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase) && !message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            using (HttpResponseMessage response = await client.SendAsync(message, token))
            {
                byte[] bytes = await response.Content.ReadAsByteArrayAsync(token);
                var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                return ((long)response.StatusCode, bytes, headers);
            }
        }

        // Called by the frame loop: waits for the request (at most a while per frame), then hands the answer to the handlers.
        bool Complete()
        {
            if (isDone) return true;
            if (waitEnd == default) waitEnd = DateTime.UtcNow.AddSeconds(longestWaitSeconds);
            // The frame loop blocks here for up to longestWaitSeconds on each frame until the
            // request completes. In Unity, a request runs in the background and never holds up a
            // frame.
            try { sending.Wait(waitEnd - DateTime.UtcNow > TimeSpan.Zero ? waitEnd - DateTime.UtcNow : TimeSpan.Zero); }
            catch (AggregateException) { }
            if (!sending.IsCompleted) { waitEnd = DateTime.UtcNow.AddSeconds(longestWaitSeconds); return false; }
            if (sending.IsCanceled || sending.Exception?.InnerException is TaskCanceledException) { Finish(Result.ConnectionError, "Request timeout"); return true; }
            if (sending.IsFaulted)
            {
                Exception e = sending.Exception.InnerException;
                Finish(Result.ConnectionError, e is HttpRequestException ? "Cannot connect to destination host" : e.Message);
                return true;
            }
            var (code, body, headers) = sending.Result;
            responseCode = code;
            responseHeaders = headers;
            downloadedBytes = (ulong)body.Length;
            if (downloadHandler != null && !downloadHandler.Feed(body)) { Finish(Result.ConnectionError, "Request aborted"); return true; }
            if (code >= 400) Finish(Result.ProtocolError, "HTTP/1.1 " + code + " " + ReasonOf(code));
            else Finish(Result.Success, null);
            return true;
        }

        static string ReasonOf(long code) => new HttpResponseMessage((System.Net.HttpStatusCode)code).ReasonPhrase ?? "";

        void Finish(Result r, string message)
        {
            if (isDone) return;
            result = r;
            error = message;
            isDone = true;
            operation?.Complete();
        }

        public void Dispose()
        {
            if (!isDone && sending != null) cancel.Cancel();
            EngineHost.webRequests.Remove(Complete);
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    static class EscapeExtensions
    {
        // The engine writes escapes in lower case (%2f).
        public static string ToLowerInvariantEscapes(this string s)
        {
            var chars = s.ToCharArray();
            for (int i = 0; i + 2 < chars.Length; i++)
                if (chars[i] == '%') { chars[i + 1] = char.ToLowerInvariant(chars[i + 1]); chars[i + 2] = char.ToLowerInvariant(chars[i + 2]); }
            return new string(chars);
        }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress => 1f;
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();
        public string error { get; protected set; }

        protected virtual byte[] GetData() => null;
        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : TextAsset.Decode(bytes);
        }
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) => ReceiveContentLength((int)contentLength);
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => isDone ? 1f : 0f;
        internal virtual int ChunkSize => int.MaxValue;
        internal virtual byte[] ChunkBuffer(int length) => new byte[length];

        // Hands the body over as the engine does while data arrives: the length, the chunks, then the end.
        internal bool Feed(byte[] body)
        {
            ReceiveContentLengthHeader((ulong)body.Length);
            for (int offset = 0; offset < body.Length; offset += ChunkSize)
            {
                int n = Math.Min(ChunkSize, body.Length - offset);
                byte[] chunk = ChunkBuffer(n);
                Buffer.BlockCopy(body, offset, chunk, 0, n);
                if (!ReceiveData(chunk, n)) return false;
            }
            CompleteContent();
            isDone = true;
            return true;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream received = new MemoryStream();
        protected override bool ReceiveData(byte[] data, int dataLength) { received.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() => received.ToArray();
        public static string GetContent(UnityWebRequest www) => www.downloadHandler.text;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream received = new MemoryStream();
        Texture2D made;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored here and in GetTexture(uri, nonReadable), unlike Unity,
        /// where it decides whether the texture's pixels stay readable from scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (made == null && received.Length > 0) { made = new Texture2D(2, 2); made.LoadImage(received.ToArray()); }
                return made;
            }
        }
        protected override bool ReceiveData(byte[] data, int dataLength) { received.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() => received.ToArray();
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public abstract class DownloadHandlerScript : DownloadHandler
    {
        readonly byte[] preallocated;
        public DownloadHandlerScript() { }
        public DownloadHandlerScript(byte[] preallocatedBuffer) { preallocated = preallocatedBuffer; }
        internal override int ChunkSize => preallocated != null && preallocated.Length > 0 ? preallocated.Length : 65536;
        internal override byte[] ChunkBuffer(int length) => preallocated ?? new byte[length];
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }
}
