// Stand-in for UnityEngine.Networking doing real HTTP with System.Net.Http off the main thread:
// UnityWebRequest (Get, Post with a WWWForm, Head), its operation for coroutines, the download
// handlers (buffer, file, texture) and WWWForm (url-encoded, multipart once binary data is in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest m_Request;
        public UnityWebRequest webRequest => m_Request;
        public override bool isDone => m_Request.isDone;
        public override float progress => m_Request.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        byte[] m_Body;
        string m_ContentType;
        volatile bool m_Done;
        long m_Total = -1;
        long m_Downloaded;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 waits forever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => m_Done;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref m_Downloaded);
        public float downloadProgress => m_Done ? 1 : m_Total > 0 ? (float)Interlocked.Read(ref m_Downloaded) / m_Total : 0;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.m_Body = formData.data;
            request.m_ContentType = formData.headers["Content-Type"];
            return request;
        }

        public void SetRequestHeader(string name, string value) => m_RequestHeaders[name] = value;

        public string GetResponseHeader(string name) => m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { m_Request = this };
            // Each call starts another transfer on the thread pool, unlike Unity, which throws
            // when a request that was already sent is sent again.
            Task.Run(Run);
            return op;
        }

        async Task Run()
        {
            try
            {
                if (timeout > 0)
                {
                    m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                }
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (m_Body != null)
                {
                    message.Content = new ByteArrayContent(m_Body);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", m_ContentType);
                }
                foreach (var h in m_RequestHeaders)
                {
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (var response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }
                    m_ResponseHeaders = headers;
                    m_Total = response.Content.Headers.ContentLength ?? -1;
                    if (isHttpError)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        var buffer = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token)) > 0)
                        {
                            downloadHandler?.ReceiveData(buffer, n);
                            Interlocked.Add(ref m_Downloaded, n);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = m_Cancel.IsCancellationRequested ? "Request timeout" : "Cannot connect to destination host";
                if (e is HttpRequestException && e.InnerException != null && e.InnerException.Message.Contains("resolve"))
                {
                    error = "Cannot resolve destination host";
                }
            }
            finally
            {
                downloadHandler?.CompleteContent();
                m_Done = true;
            }
        }

        /// <summary>
        /// Run reports this cancellation as a network error reading "Request timeout", unlike
        /// Unity, which reports an aborted request.
        /// </summary>
        public void Abort() => m_Cancel.Cancel();

        public void Dispose()
        {
            m_Cancel.Cancel();
            downloadHandler?.Dispose();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        protected readonly MemoryStream m_Buffer = new MemoryStream();

        public byte[] data
        {
            get { lock (m_Buffer) return m_Buffer.ToArray(); }
        }

        public string text => Encoding.UTF8.GetString(data);

        protected internal virtual void ReceiveData(byte[] bytes, int length)
        {
            lock (m_Buffer) m_Buffer.Write(bytes, 0, length);
        }

        protected internal virtual void CompleteContent() { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Writes the body to the file.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly FileStream m_File;

        public DownloadHandlerFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            m_File = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Bytes go only to the file, so data and text stay empty here, unlike Unity, whose
        /// DownloadHandlerFile does not support raw data access and throws.
        /// </summary>
        protected internal override void ReceiveData(byte[] bytes, int length) => m_File.Write(bytes, 0, length);
        protected internal override void CompleteContent() => m_File.Dispose();
        public override void Dispose() => m_File.Dispose();
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>A Texture2D of the downloaded image's size.</summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(www.downloadHandler.data);
            return texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] value, string fileName, string mimeType)> m_Fields = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = "----unity" + Guid.NewGuid().ToString("N");
        bool m_Multipart;

        public void AddField(string fieldName, string value) => m_Fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=" + m_Boundary : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!m_Multipart)
                {
                    var text = string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.value))));
                    return Encoding.UTF8.GetBytes(text);
                }
                foreach (var f in m_Fields)
                {
                    var head = "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"";
                    head += f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType + "\r\n\r\n" : "\r\n\r\n";
                    var bytes = Encoding.UTF8.GetBytes(head);
                    ms.Write(bytes, 0, bytes.Length);
                    ms.Write(f.value, 0, f.value.Length);
                    ms.Write(new byte[] { 13, 10 }, 0, 2);
                }
                var end = Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n");
                ms.Write(end, 0, end.Length);
                return ms.ToArray();
            }
        }
    }
}
