// Stand-in for Unity's WWW, WWWForm and AssetBundle (UnityEngine): real HTTP through HttpClient.
// The network moves one step a frame: each frame takes at most one new state (a body chunk,
// or the end) of every request in flight, so a script sees progress, errors and completion frame by frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });
		static readonly List<WWW> inFlight = new List<WWW>();
		class State { public float progress; public bool done; public string error; public byte[] data; }
		readonly BlockingCollection<State> states = new BlockingCollection<State>();

		public string url { get; private set; }
		public bool isDone { get; private set; }
		public float progress { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle { get { return isDone && error == null ? new AssetBundle(bytes) : null; } }
		public override bool keepWaiting { get { return !isDone; } }

		public WWW(string url) : this(url, (HttpContent)null) { }
		public WWW(string url, WWWForm form) : this(url, form.Content()) { }
		WWW(string url, HttpContent content)
		{
			this.url = url;
			HttpRequestMessage request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
			inFlight.Add(this);
			Task.Run(() => Fetch(request));
		}
		public void Dispose() { inFlight.Remove(this); }

		async Task Fetch(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
				{
					if (!response.IsSuccessStatusCode)
					{
						byte[] body = await response.Content.ReadAsByteArrayAsync();
						states.Add(new State { done = true, data = body, error = (int)response.StatusCode + " " + response.ReasonPhrase });
						return;
					}
					long? total = response.Content.Headers.ContentLength;
					Stream stream = await response.Content.ReadAsStreamAsync();
					MemoryStream received = new MemoryStream();
					byte[] buffer = new byte[32768];
					int n;
					while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						received.Write(buffer, 0, n);
						if (total.HasValue && received.Length >= total.Value) break;
						states.Add(new State { progress = total.HasValue && total.Value > 0 ? (float)received.Length / total.Value : 0 });
					}
					states.Add(new State { done = true, progress = 1, data = received.ToArray() });
				}
			}
			catch (Exception e)
			{
				states.Add(new State { done = true, error = e.InnerException != null ? e.InnerException.Message : e.Message });
			}
		}

		/// <summary>Each frame, every request in flight takes its next state (waiting for it, up to 10 s).</summary>
		internal static void Step()
		{
			foreach (WWW w in inFlight.ToList())
			{
				State s;
				if (!w.states.TryTake(out s, 10000)) continue;
				w.progress = s.progress;
				if (!s.done) continue;
				w.bytes = s.data ?? new byte[0];
				w.error = s.error;
				w.isDone = true;
				inFlight.Remove(w);
			}
		}
	}

	/// <summary>An ICMP echo (real, through the system), answered in the background.</summary>
	public class Ping
	{
		volatile int answer = -2;
		public Ping(string address)
		{
			ip = address;
			Task.Run(async () =>
			{
				try
				{
					var reply = await new System.Net.NetworkInformation.Ping().SendPingAsync(address, 1000);
					answer = reply.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)reply.RoundtripTime : -1;
				}
				catch (Exception) { answer = -1; }
			});
		}
		public string ip { get; private set; }
		public bool isDone { get { return answer != -2; } }
		public int time { get { return isDone ? answer : -1; } }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value ?? "")); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
		internal HttpContent Content()
		{
			return new FormUrlEncodedContent(fields);
		}
	}

	/// <summary>A downloaded bundle. Its bytes list its assets, a line each: name, type, and for a prefab the
	/// components it carries. Art is blank; a scene-like prefab is one the host built and added by name.</summary>
	public class AssetBundle : Object
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		readonly Dictionary<string, string[]> assets = new Dictionary<string, string[]>();
		readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		internal AssetBundle(byte[] data)
		{
			string last = null;
			foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
			{
				// A text asset's lines follow its own, each behind a tab.
				if (line.StartsWith("\t") && last != null) { texts[last] = (texts.ContainsKey(last) ? texts[last] : "") + line.Substring(1) + "\n"; continue; }
				string[] words = line.Split(new[] { ' ', '\t', '\r', '\0' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length > 1) assets[last = words[0]] = words;
			}
		}

		/// <summary>The host puts a tree it built (its root inactive, so nothing in it woke) into every bundle under a name.</summary>
		public static void Add(string name, GameObject root)
		{
			foreach (Transform t in root.transform.AllInHierarchy()) t.gameObject.isAsset = true;
			root.activeSelfFlag = true;
			prefabs[name] = root;
		}

		public Object LoadAsset(string name) { return LoadAsset(name, null); }
		/// <summary>A listed asset in its own type (or the asked one); an unlisted one only when a type is asked, as blank art.</summary>
		public Object LoadAsset(string name, Type type)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(name, out prefab) && (type == null || type == typeof(GameObject))) return prefab;
			string[] asset;
			if (!assets.TryGetValue(name, out asset)) return type == null ? null : Placeholder.Make(name, type);
			string text;
			if (texts.TryGetValue(name, out text)) return new TextAsset(Encoding.UTF8.GetBytes(text));
			Type own = typeof(Object).Assembly.GetType("UnityEngine." + asset[1]);
			Object made = Placeholder.Make(name, type ?? own);
			GameObject go = made as GameObject;
			for (int i = 2; go != null && i < asset.Length; i++) go.AddComponent(typeof(Object).Assembly.GetType(asset[i]) ?? typeof(Object).Assembly.GetType("UnityEngine." + asset[i]));
			return made;
		}
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
	}
}
