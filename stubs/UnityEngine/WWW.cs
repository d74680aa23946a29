// Stand-in for the Unity engine's UnityEngine.WWW and WWWForm: HTTP requests through a shared HttpClient, and file:// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
    public class WWWForm {
        struct Field {
            public string name;
            public byte[] data;
            public string fileName;
            public string mimeType;
        }

        readonly List<Field> m_Fields = new List<Field>();
        readonly string m_Boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N");
        bool m_HasBinary;

        public void AddField(string fieldName, string value) {
            m_Fields.Add(new Field { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? "") });
        }

        public void AddField(string fieldName, int i) {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName) {
            AddBinaryData(fieldName, contents, fileName, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) {
            m_HasBinary = true;
            m_Fields.Add(new Field { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? "file.dat", mimeType = mimeType ?? "application/octet-stream" });
        }

        /// The request headers the form needs (its Content-Type).
        public Dictionary<string, string> headers {
            get {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = m_HasBinary ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        /// The encoded body: url-encoded fields, or multipart when binary data was added.
        public byte[] data {
            get {
                using (MemoryStream ms = new MemoryStream()) {
                    if (!m_HasBinary) {
                        for (int i = 0; i < m_Fields.Count; i++) {
                            string part = (i > 0 ? "&" : "") + WWW.EscapeURL(m_Fields[i].name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_Fields[i].data));
                            byte[] b = Encoding.UTF8.GetBytes(part);
                            ms.Write(b, 0, b.Length);
                        }
                        return ms.ToArray();
                    }
                    foreach (Field f in m_Fields) {
                        StringBuilder head = new StringBuilder();
                        head.Append("--").Append(m_Boundary).Append("\r\n");
                        if (f.fileName != null) {
                            head.Append("Content-Disposition: form-data; name=\"").Append(f.name).Append("\"; filename=\"").Append(f.fileName).Append("\"\r\n");
                            head.Append("Content-Type: ").Append(f.mimeType).Append("\r\n\r\n");
                        } else {
                            head.Append("Content-Disposition: form-data; name=\"").Append(f.name).Append("\"\r\n");
                            head.Append("Content-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                        }
                        byte[] hb = Encoding.UTF8.GetBytes(head.ToString());
                        ms.Write(hb, 0, hb.Length);
                        ms.Write(f.data, 0, f.data.Length);
                        ms.Write(new byte[] { 13, 10 }, 0, 2);
                    }
                    byte[] end = Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n");
                    ms.Write(end, 0, end.Length);
                    return ms.ToArray();
                }
            }
        }
    }

    public class WWW : IDisposable {
        static readonly HttpClient s_Client = new HttpClient();

        readonly string m_Url;
        readonly Task m_Task;
        volatile bool m_Done;
        string m_Error;
        byte[] m_Bytes = new byte[0];
        Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null) {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            m_Url = url;
            m_Task = Task.Run(() => Run(url, postData, headers));
            lock (s_InFlight) {
                s_InFlight.Add(m_Task);
            }
        }

        static readonly List<Task> s_InFlight = new List<Task>();

        /// The frame loop runs faster than real time, so a frame first lets the requests in flight
        /// finish (up to timeoutMs), as the network would within a frame's time on a device.
        internal static void WaitForInFlight(int timeoutMs) {
            Task[] tasks;
            lock (s_InFlight) {
                s_InFlight.RemoveAll(t => t.IsCompleted);
                tasks = s_InFlight.ToArray();
            }
            if (tasks.Length > 0) {
                Task.WaitAll(tasks, timeoutMs);
            }
        }

        async Task Run(string url, byte[] postData, Dictionary<string, string> headers) {
            try {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
                    string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                    if (File.Exists(path)) {
                        m_Bytes = File.ReadAllBytes(path);
                    } else {
                        m_Error = "Couldn't open file " + path;
                    }
                    return;
                }
                using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url)) {
                    string contentType = null;
                    if (headers != null) {
                        foreach (KeyValuePair<string, string> h in headers) {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
                                contentType = h.Value;
                            } else {
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    if (postData != null) {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false)) {
                        byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Dictionary<string, string> rh = new Dictionary<string, string>();
                        rh["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) {
                            rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) {
                            rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                        m_ResponseHeaders = rh;
                        m_Bytes = body;
                        if (!response.IsSuccessStatusCode) {
                            m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            } catch (Exception e) {
                m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
            } finally {
                m_Done = true;
            }
        }

        public string url {
            get { return m_Url; }
        }

        public bool isDone {
            get { return m_Done; }
        }

        /// <summary>
        /// This is a fixed 0 until the request finishes and then jumps to 1. Unity reports
        /// fractional download progress between those values while the transfer runs.
        /// </summary>
        public float progress {
            get { return m_Done ? 1f : 0f; }
        }

        /// Null while running and after success; the failure text otherwise.
        public string error {
            get { return m_Done ? m_Error : null; }
        }

        public byte[] bytes {
            get { return m_Done ? m_Bytes : new byte[0]; }
        }

        public string text {
            get {
                byte[] b = bytes;
                if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) {
                    return Encoding.UTF8.GetString(b, 3, b.Length - 3);
                }
                return Encoding.UTF8.GetString(b);
            }
        }

        public Dictionary<string, string> responseHeaders {
            get { return m_Done ? m_ResponseHeaders : new Dictionary<string, string>(); }
        }

        /// <summary>
        /// Does nothing here, so the background request keeps running and its results stay readable
        /// after disposal. Unity's Dispose releases the underlying request and aborts a download
        /// that is still in progress.
        /// </summary>
        public void Dispose() {
        }

        public static string EscapeURL(string s) {
            return WebUtility.UrlEncode(s);
        }

        public static string UnEscapeURL(string s) {
            return WebUtility.UrlDecode(s);
        }
    }
}
