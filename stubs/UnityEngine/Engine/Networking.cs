// Stand-in for UnityEngine.Networking (UnityWebRequest and handlers) and UnityEngine.WWW (Unity core): real HTTP, file:// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    // The frame loop runs faster than real time, so the call that starts a request waits for the response (the servers
    // are local; 60 s at most when no timeout is set) and the request reports done from the next frame on: runs repeat.
    // One finished exchange: status, body, or the network error that prevented it.
    internal sealed class HttpExchange
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public int status;
        public string reason = "";
        public byte[] body = new byte[0];
        public string networkError;

        // Performs the exchange on a pool thread and waits for it.
        public static HttpExchange Fetch(string url, string method, byte[] upload, string contentType,
            IDictionary<string, string> headers, int timeoutSeconds)
        {
            int seconds = timeoutSeconds > 0 ? timeoutSeconds : 60;
            return Task.Run(() => Run(url, method, upload, contentType, headers, seconds)).GetAwaiter().GetResult();
        }

        static async Task<HttpExchange> Run(string url, string method, byte[] upload, string contentType,
            IDictionary<string, string> headers, int timeoutSeconds)
        {
            HttpExchange result = new HttpExchange();
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.LocalPath : url.Substring(7);
                    if (!File.Exists(path))
                    {
                        result.networkError = "Cannot open file " + path;
                        return result;
                    }
                    result.body = await File.ReadAllBytesAsync(path);
                    result.status = 200;
                    return result;
                }
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
                using (CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)))
                {
                    if (upload != null)
                    {
                        request.Content = new ByteArrayContent(upload);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
                    }
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                if (request.Content != null)
                                {
                                    request.Content.Headers.Remove("Content-Type");
                                    request.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                                }
                            }
                            else
                            {
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    using (HttpResponseMessage response = await s_client.SendAsync(request, cancel.Token))
                    {
                        result.status = (int)response.StatusCode;
                        result.reason = response.ReasonPhrase ?? "";
                        result.body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                result.networkError = "Request timeout";
            }
            catch (Exception e)
            {
                result.networkError = "Cannot connect to destination host (" + e.Message + ")";
            }
            return result;
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal abstract void Receive(byte[] body);

        public virtual byte[] data { get { return null; } }
        public virtual string text { get { return null; } }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        byte[] m_data;

        internal override void Receive(byte[] body) { m_data = body; }

        public override byte[] data { get { return m_data; } }
        public override string text { get { return m_data == null ? null : Encoding.UTF8.GetString(m_data); } }
    }

    // Writes the response body to a file.
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_path;

        public DownloadHandlerFile(string path, int bufferSize, FileShare fileShare)
        {
            m_path = path;
        }

        internal override void Receive(byte[] body)
        {
            string dir = Path.GetDirectoryName(m_path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllBytes(m_path, body);
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_data;

        public string contentType { get; set; }
        public byte[] data { get { return m_data; } }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_data = data;
            contentType = "application/octet-stream";
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    // Unity 2017 rules: isError and error mean a network failure; an HTTP error status also sets error.
    public class UnityWebRequest : IDisposable
    {
        UnityWebRequestAsyncOperation m_operation;
        HttpExchange m_result;

        public UnityWebRequest(string url) : this(url, "GET")
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public bool isDone { get { return m_operation != null && m_operation.isDone; } }
        public bool isError { get { return isDone && m_result.networkError != null; } }
        public long responseCode { get { return isDone ? m_result.status : -1; } }
        public ulong downloadedBytes { get { return isDone ? (ulong)m_result.body.Length : 0UL; } }

        public string error
        {
            get
            {
                if (!isDone)
                {
                    return null;
                }
                if (m_result.networkError != null)
                {
                    return m_result.networkError;
                }
                return m_result.status >= 400 ? "HTTP/1.1 " + m_result.status + " " + m_result.reason : null;
            }
        }

        public AsyncOperation Send()
        {
            // A second Send hands back the first operation without sending again; Unity refuses to
            // send a request twice and throws an InvalidOperationException.
            if (m_operation != null)
            {
                return m_operation;
            }
            HttpExchange result = HttpExchange.Fetch(url, method, uploadHandler != null ? uploadHandler.data : null,
                uploadHandler != null ? uploadHandler.contentType : null, null, timeout);
            if (result.networkError == null && downloadHandler != null)
            {
                try
                {
                    downloadHandler.Receive(result.body);
                }
                catch (Exception e)
                {
                    result.networkError = "Cannot write the download: " + e.Message;
                }
            }
            m_result = result;
            m_operation = new UnityWebRequestAsyncOperation { webRequest = this };
            AsyncOperation.NextFrame(m_operation);
            return m_operation;
        }

        /// <summary>
        /// Does nothing in this stub, so the handlers and their data stay readable afterwards;
        /// Unity's Dispose frees the request and, by default, its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace UnityEngine
{
    // WWW: the request starts at construction; `yield return www` waits until it is done.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_url;
        readonly HttpExchange m_result;
        readonly int m_startFrame;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            m_startFrame = Time.frameCount;
            m_result = HttpExchange.Fetch(url, postData != null ? "POST" : "GET", postData,
                "application/x-www-form-urlencoded", headers, 0);
        }

        bool done { get { return Time.frameCount > m_startFrame; } }

        public override bool keepWaiting { get { return !done; } }
        public bool isDone { get { return done; } }
        public byte[] bytes { get { return done ? m_result.body : new byte[0]; } }
        public string text { get { return done ? Encoding.UTF8.GetString(m_result.body) : ""; } }
        public int bytesDownloaded { get { return done ? m_result.body.Length : 0; } }

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            // No audio is decoded: the clip only gets the URL's file name and keeps the default
            // length. Unity builds the clip from the downloaded audio data.
            return done && m_result.body.Length > 0 ? new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(m_url) } : null;
        }

        public string error
        {
            get
            {
                if (!done)
                {
                    return null;
                }
                if (m_result.networkError != null)
                {
                    return m_result.networkError;
                }
                return m_result.status >= 400 ? m_result.status + " " + m_result.reason : null;
            }
        }

        // A texture with the downloaded image's size (PNG or JPEG header), named after the URL's file.
        public Texture2D textureNonReadable
        {
            get
            {
                Texture2D texture = new Texture2D(2, 2);
                LoadImageIntoTexture(texture);
                string path = Uri.TryCreate(m_url, UriKind.Absolute, out Uri uri) ? uri.LocalPath : m_url;
                texture.name = Path.GetFileNameWithoutExtension(path);
                return texture;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (done && error == null)
            {
                tex.ReadImageSize(m_result.body);
            }
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void Dispose()
        {
        }
    }
}
