// Stand-in for the Unity engine: legacy WWW / WWWForm (file reads and real HTTP POSTs, finished on the host's frames).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { files.Add(Tuple.Create(fieldName, contents, fileName, mimeType)); }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        Task<Tuple<byte[], string>> task;
        byte[] data;
        string err;
        bool done;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            // Unlike Unity, isDone and the results stay unset until EngineHost calls Poll after
            // the background fetch has ended.
            task = Task.Run(() => Fetch(url, form));
            EngineHost.webs.Add(this);
        }

        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public byte[] bytes { get { return data ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public string error { get { return err; } }

        internal bool Poll()
        {
            if (!task.IsCompleted) return false;
            data = task.Result.Item1;
            err = task.Result.Item2;
            done = true;
            return true;
        }

        static async Task<Tuple<byte[], string>> Fetch(string url, WWWForm form)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    return Tuple.Create(File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7))), (string)null);
                var u = new Uri(url);
                string host;
                // Requests to a host listed in EngineHost.redirects go to the mapped host instead,
                // which Unity's WWW does not do.
                if (EngineHost.redirects.TryGetValue(u.Host, out host)) u = new Uri(u.Scheme + "://" + host + u.PathAndQuery);
                HttpResponseMessage r;
                if (form == null) r = await client.GetAsync(u);
                else
                {
                    var content = new MultipartFormDataContent();
                    foreach (var f in form.files)
                    {
                        var part = new ByteArrayContent(f.Item2);
                        part.Headers.ContentType = MediaTypeHeaderValue.Parse(f.Item4);
                        content.Add(part, f.Item1, f.Item3);
                    }
                    r = await client.PostAsync(u, content);
                }
                var body = await r.Content.ReadAsByteArrayAsync();
                return Tuple.Create(body, r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase);
            }
            catch (Exception e) { return Tuple.Create((byte[])null, e.Message); }
        }
    }
}
