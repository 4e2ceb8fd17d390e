// Stand-in for UnityEngine's WWW and WWWForm: real HTTP through HttpClient. A URL whose origin is in Engine.Hosts goes to
// the origin it names there (the stand-in server on this machine); the frame loop waits for requests in flight.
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
        internal readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = "file.dat", string mimeType = "application/octet-stream") =>
            files.Add((fieldName, contents, fileName, mimeType));

        internal HttpContent Content()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields);
            var multi = new MultipartFormDataContent();
            foreach (var f in fields) multi.Add(new StringContent(f.Value), f.Key);
            foreach (var f in files)
            {
                var part = new ByteArrayContent(f.data);
                part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                multi.Add(part, f.name, f.file);
            }
            return multi;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        internal readonly Task task;
        internal long waited;
        byte[] body = new byte[0];
        string errorText;

        public string url { get; }
        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            string target = Route(url);
            // Only this machine is reachable: an address that the hosts table does not point here fails as unreachable.
            bool local = Uri.TryCreate(target, UriKind.Absolute, out Uri uri) && uri.IsLoopback;
            task = Send(() => !local ? throw new HttpRequestException("not reachable")
                : form == null ? http.GetAsync(target) : http.PostAsync(target, form.Content()));
            Engine.requests.Add(this);
        }

        static string Route(string url)
        {
            foreach (var kv in Engine.Hosts)
                if (url.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase)) return kv.Value + url.Substring(kv.Key.Length);
            return url;
        }

        async Task Send(Func<Task<HttpResponseMessage>> request)
        {
            try
            {
                using HttpResponseMessage response = await request().ConfigureAwait(false);
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { errorText = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host"; }
        }

        public string error => isDone ? errorText : null;
        public byte[] bytes => isDone ? body : new byte[0];
        public string text => isDone ? Encoding.UTF8.GetString(body) : "";
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public void Dispose() { }
    }
}

// Unity's networking module, which the game imports and uses none of (it downloads through WWW); an empty internal class
// makes the namespace exist.
namespace UnityEngine.Networking { internal static class Imported { } }
