// Stand-in for Unity's web requests (Unity is not available here): UnityWebRequest, WWW and WWWForm do real
// HTTP (form-urlencoded POST, or GET) on the thread pool; the loop polls isDone, as Unity's scripts do. As in Unity,
// a request is done (and has its text) only from a frame later than the one that sent it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly DownloadHandler answer = new DownloadHandler { sentFrame = Engine.frameCount };
        public WWW(string url) { answer.request = UnityWebRequest.Fetch(url, null); }
        public WWW(string url, WWWForm form) { answer.request = UnityWebRequest.Fetch(url, form); }
        public bool isDone { get { return answer.isDone; } }
        public string text { get { return answer.text ?? ""; } }
        public override bool keepWaiting { get { return !isDone; } }
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here gives up after 30 seconds, while Unity's UnityWebRequest has no
        /// timeout unless its timeout property is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly string url;
        readonly WWWForm form;

        UnityWebRequest(string url, WWWForm form) { this.url = url; this.form = form; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, null); }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, formData ?? new WWWForm()); }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone { get { return downloadHandler.isDone; } }

        /// <summary>
        /// Sending twice starts a second fetch in this stub, whereas Unity throws once a request
        /// has already been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            downloadHandler.sentFrame = Engine.frameCount;
            downloadHandler.request = Fetch(url, form);
            return new UnityWebRequestAsyncOperation(this);
        }

        /// <summary>
        /// Empty here; Unity's Dispose aborts a request still in flight and releases it.
        /// </summary>
        public void Dispose() { }

        // The answer's text; "" when the server can't be reached (Unity leaves the text empty then).
        internal static async Task<string> Fetch(string url, WWWForm form)
        {
            System.Threading.Interlocked.Increment(ref Engine.requests);
            try
            {
                using var response = form == null
                    ? await client.GetAsync(url).ConfigureAwait(false)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Request to " + url + " failed: " + e.Message);
                return "";
            }
            finally { System.Threading.Interlocked.Decrement(ref Engine.requests); }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        public override bool isDone { get { return request.isDone; } }
    }

    public class DownloadHandler
    {
        internal Task<string> request;
        internal int sentFrame;
        internal bool isDone { get { return request != null && Engine.frameCount > sentFrame && request.IsCompleted; } }
        public string text { get { return isDone ? request.Result : null; } }
    }
}
