// Stands in for the Unity engine: the legacy WWW and WWWForm, over UnityWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;
        Texture2D made;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST,
                new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
            if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
            request.SendWebRequest();
        }

        public override bool keepWaiting => !request.isDone;
        public bool isDone => request.isDone;
        public float progress => request.downloadProgress;
        public float uploadProgress => request.uploadProgress;
        public string url => request.url;
        public string error => request.isDone ? request.error : null;
        public byte[] bytes => request.isDone ? request.downloadHandler.data : new byte[0];
        public string text => request.isDone ? request.downloadHandler.text : "";
        public int bytesDownloaded => (int)request.downloadedBytes;
        public Dictionary<string, string> responseHeaders => request.GetResponseHeaders() ?? new Dictionary<string, string>();
        public Texture2D texture
        {
            get
            {
                // Creates the texture once and returns that same object on later reads, unlike
                // Unity, which allocates a new Texture2D on each read.
                if (made == null) { made = new Texture2D(2, 2); LoadImageIntoTexture(made); }
                return made;
            }
        }
        public Texture2D textureNonReadable => texture;
        /// <summary>
        /// Returns a blank clip named after the URL's file and ignores the downloaded bytes, unlike
        /// Unity, which builds the clip from the downloaded audio.
        /// </summary>
        public AudioClip GetAudioClip() => AudioClip.Blank(Path.GetFileNameWithoutExtension(url));
        public void LoadImageIntoTexture(Texture2D texture) { if (isDone && bytes.Length > 0) texture.LoadImage(bytes); }
        public void Dispose() => request.Dispose();

        public static string EscapeURL(string s) => UnityWebRequest.EscapeURL(s);
        /// <summary>
        /// Ignores the encoding argument, unlike Unity, which escapes with the given encoding.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) => UnityWebRequest.EscapeURL(s);
        public static string UnEscapeURL(string s) => UnityWebRequest.UnEscapeURL(s);
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] content, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
        bool containsFiles;
        readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => fields.Add((fieldName, e.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            containsFiles = true;
            fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = containsFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var body = new MemoryStream();
                void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                if (!containsFiles)
                {
                    for (int i = 0; i < fields.Count; i++)
                        Write((i > 0 ? "&" : "") + WWW.EscapeURL(fields[i].name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(fields[i].content)));
                    return body.ToArray();
                }
                foreach (var f in fields)
                {
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    if (f.fileName != null) Write("; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType);
                    Write("\r\n\r\n");
                    body.Write(f.content, 0, f.content.Length);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
