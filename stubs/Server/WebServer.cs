// Stand-in for the game's PHP web server: an HttpListener on this machine answering the paths the game asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Server
{
	public class WebServer
	{
		public const string MainBundlePath = "/assetbundles/main.unity3d";
		const int BundleSize = 256 * 1024;
		readonly HttpListener listener = new HttpListener();

		/// <summary>When set, a bundle download breaks off after its first part.</summary>
		public bool DropDownloads { get; set; }

		/// <summary>Every path asked for, in order.</summary>
		public readonly List<string> Requests = new List<string>();

		public WebServer(string url) { listener.Prefixes.Add(url.TrimEnd('/') + "/"); }

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop() { listener.Close(); }

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			lock (Requests) Requests.Add(path);
			HttpListenerResponse response = context.Response;
			try
			{
				if (path == MainBundlePath) SendBundle(response);
				else { response.StatusCode = 404; response.Close(); }
			}
			catch (Exception) { response.Abort(); }
		}

		/// <summary>The main asset bundle: the list of its assets (MainBundle.txt), padded and sent in parts.</summary>
		void SendBundle(HttpListenerResponse response)
		{
			byte[] bundle = new byte[BundleSize];
			using (Stream list = typeof(WebServer).Assembly.GetManifestResourceStream("MainBundle.txt")) list.Read(bundle, 0, (int)list.Length);
			int part = BundleSize / 8;
			response.ContentLength64 = BundleSize;
			Stream output = response.OutputStream;
			for (int sent = 0; sent < BundleSize; sent += part)
			{
				output.Write(bundle, sent, part);
				output.Flush();
				if (DropDownloads) { response.Abort(); return; }
			}
			response.Close();
		}
	}
}
