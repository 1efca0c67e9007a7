// Stand-in for the Unity engine (UnityEngine.Networking and UnityEngine): UnityWebRequest (real HTTP through
// HttpClient in the background; the frame loop never blocks), WWWForm and Ping (a real ICMP ping in the
// background).
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {

    public class WWWForm {

        private readonly StringBuilder m_Data = new StringBuilder();

        public void AddField(string fieldName, string value) {
            if(m_Data.Length > 0) {
                m_Data.Append('&');
            }
            m_Data.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        public void AddField(string fieldName, int i) {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>The fields url-encoded (application/x-www-form-urlencoded).</summary>
        public byte[] data {
            get { return Encoding.UTF8.GetBytes(m_Data.ToString()); }
        }
    }

    public sealed class Ping {

        private volatile bool m_Done;
        private int m_Time = -1;

        public Ping(string address) {
            Background.Started();
            Task.Run(() => {
                int result = -1;
                try {
                    using(System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping()) {
                        PingReply reply = ping.Send(address, 2000);
                        if(reply.Status == IPStatus.Success) {
                            result = (int)reply.RoundtripTime;
                        }
                    }
                } catch(Exception) {
                    result = -1;
                }
                m_Time = result;
                m_Done = true;
                Background.Finished();
            });
        }

        public bool isDone {
            get { return m_Done; }
        }

        /// <summary>Round trip in ms once done; -1 while running or when the ping failed.</summary>
        public int time {
            get { return m_Done ? m_Time : -1; }
        }
    }
}

namespace UnityEngine.Networking {

    public class DownloadHandler {

        internal byte[] m_Data;

        public string text {
            get { return m_Data == null ? "" : Encoding.UTF8.GetString(m_Data); }
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation {

        public UnityWebRequest webRequest { get; internal set; }

        internal override bool Done {
            get { return webRequest.isDone; }
        }
    }

    public class UnityWebRequest : IDisposable {

        private static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private byte[] m_Body;
        private string m_ContentType;
        private CancellationTokenSource m_Cancel;
        private volatile bool m_Done;

        public UnityWebRequest(string url, string method) {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }

        /// <summary>
        /// Every request starts with a DownloadHandlerBuffer in this stub, including one made with
        /// this constructor, whereas in Unity the two-argument constructor leaves downloadHandler
        /// null and only factories such as Get attach a buffer.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();

        public bool isDone {
            get { return m_Done; }
        }

        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) {
            return new UnityWebRequest(uri, "GET");
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) {
            UnityWebRequest request = new UnityWebRequest(uri, "POST");
            request.m_Body = formData.data;
            request.m_ContentType = "application/x-www-form-urlencoded";
            return request;
        }

        public UnityWebRequestAsyncOperation SendWebRequest() {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation { webRequest = this };
            // A second SendWebRequest on the same request returns a fresh operation for the
            // request already running or finished in this stub, where Unity throws an
            // InvalidOperationException.
            if(m_Cancel != null) {
                return operation;
            }
            m_Cancel = new CancellationTokenSource();
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
            if(m_Body != null) {
                message.Content = new ByteArrayContent(m_Body);
                if(m_ContentType != null) {
                    message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(m_ContentType);
                }
            }
            CancellationToken token = m_Cancel.Token;
            Background.Started();
            Task.Run(async () => {
                try {
                    using(HttpResponseMessage response = await s_Client.SendAsync(message, token)) {
                        byte[] body = await response.Content.ReadAsByteArrayAsync(token);
                        if(downloadHandler != null) {
                            downloadHandler.m_Data = body;
                        }
                        int responseCode = (int)response.StatusCode;
                        if(responseCode >= 400) {
                            isHttpError = true;
                            error = "HTTP/" + response.Version.ToString(2) + " " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                } catch(OperationCanceledException) {
                    isNetworkError = true;
                    error = "Request aborted";
                } catch(HttpRequestException e) {
                    isNetworkError = true;
                    error = e.InnerException is System.Net.Sockets.SocketException ? "Cannot connect to destination host" : e.Message;
                } catch(Exception e) {
                    isNetworkError = true;
                    error = e.Message;
                } finally {
                    message.Dispose();
                    m_Done = true;
                    Background.Finished();
                }
            });
            return operation;
        }

        /// <summary>Aborts the request if it is still running.</summary>
        public void Dispose() {
            if(m_Cancel != null && !m_Done) {
                m_Cancel.Cancel();
            }
        }
    }
}
