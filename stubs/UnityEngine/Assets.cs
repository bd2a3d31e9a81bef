// Stand-in for the Unity engine: WWW over HttpClient (only through the http_proxy proxy), asset bundles, resources and type lookup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    public class WWW : IDisposable
    {
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] data = new byte[0];
        long received, length;
        AssetBundle bundle;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            // Without an http_proxy environment variable this stub fails at once with an error,
            // unlike Unity's WWW, which connects directly.
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            if (string.IsNullOrEmpty(proxy))
            {
                error = "no http_proxy set";
                done = true;
                return;
            }
            Task.Run(() => Fetch(url, form, proxy));
        }

        async Task Fetch(string url, WWWForm form, string proxy)
        {
            try
            {
                using var client = new HttpClient(new HttpClientHandler { Proxy = new WebProxy(proxy), UseProxy = true });
                var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    return;
                }
                length = response.Content.Headers.ContentLength ?? 0;
                var stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                var all = new MemoryStream();
                var chunk = new byte[65536];
                int n;
                while ((n = await stream.ReadAsync(chunk, cancel.Token)) > 0)
                {
                    all.Write(chunk, 0, n);
                    Interlocked.Add(ref received, n);
                }
                data = all.ToArray();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        public bool isDone => done;
        public string error { get; private set; }
        public byte[] bytes => done ? data : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public float progress => done ? 1 : length > 0 ? (float)Interlocked.Read(ref received) / length : 0;
        public AssetBundle assetBundle => !done || error != null ? null : bundle ??= new AssetBundle(data);

        public void Dispose() => cancel.Cancel();
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        /// <summary>
        /// The bytes are wrapped whole as one TextAsset main asset and are never parsed as a
        /// bundle, unlike Unity, which reads the asset bundle format.
        /// </summary>
        internal AssetBundle(byte[] bytes) => mainAsset = new TextAsset(bytes);

        public Object mainAsset { get; }

        /// <summary>
        /// The request is already done with progress 1 when returned, unlike Unity, which completes
        /// it asynchronously.
        /// </summary>
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) =>
            new AssetBundleCreateRequest { assetBundle = new AssetBundle(binary), isDone = true, progress = 1 };

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) mainAsset.destroyed = true;
            destroyed = true;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes) => this.bytes = bytes;

        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public sealed class Resources
    {
        public static Object Load(string path)
        {
            // Loads raw bytes as a TextAsset from a Resources folder under the working directory,
            // taking the first ordinal match with any extension, unlike Unity, which loads built
            // resources of any asset type.
            string full = Path.Combine(Directory.GetCurrentDirectory(), "Resources", path);
            string dir = Path.GetDirectoryName(full);
            string file = File.Exists(full) ? full : null;
            if (file == null && Directory.Exists(dir))
            {
                var found = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
                Array.Sort(found, StringComparer.Ordinal);
                if (found.Length > 0) file = found[0];
            }
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(full) };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if ((object)assetToUnload != null) assetToUnload.destroyed = true;
        }
    }

    public sealed class Types
    {
        public static Type GetType(string typeName, string assemblyName)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if (a.GetName().Name == assemblyName) return a.GetType(typeName);
            try
            {
                return Assembly.Load(assemblyName).GetType(typeName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
