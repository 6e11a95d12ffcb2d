// Stand-in for Unity's runtime services (UnityEngine): Time, Debug, Application, Screen, PlayerPrefs, Resources, scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)Engine.clock; } }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float deltaTime { get { return Engine.frameTime; } }
		/// <summary>
		/// Setting fixedDeltaTime is ignored in this stub and it always reads as the frame time,
		/// unlike Unity, which keeps a separate fixed step.
		/// </summary>
		public static float fixedDeltaTime { get { return Engine.frameTime; } set { } }
		public static float realtimeSinceStartup { get { return time; } }
		public static float timeScale = 1;
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static int seed { set { random = new System.Random(value); } }
		public static float value { get { return (float)random.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
		public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1); return v; } }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void DrawRay(Vector3 a, Vector3 d) { }
		public static void DrawRay(Vector3 a, Vector3 d, Color c) { }
	}

	public enum RuntimePlatform { WindowsEditor, OSXEditor, LinuxPlayer, Android, IPhonePlayer, WindowsPlayer, OSXPlayer }
	public enum SystemLanguage { Dutch, English, French, German, Italian, Portuguese, Spanish, Unknown }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
		public static void LoadLevel(string name) { Engine.LoadScene(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadScene(name); }
	}

	/// <summary>The device: a vibration is logged.</summary>
	public static class Handheld { public static void Vibrate() { Debug.Log("Handheld.Vibrate"); } }

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	/// <summary>Real preferences, kept in a file under Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
					}
				return values;
			}
		}
		static string Get(string key, char type) { string v; return Values.TryGetValue(key, out v) && v[0] == type ? v.Substring(1) : null; }
		/// <summary>
		/// Every change rewrites the whole file at once in this stub, unlike Unity, which writes
		/// preferences on Save or on quit.
		/// </summary>
		static void Set(string key, string value) { Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { Set(key, "i" + value); }
		public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s" + value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v); }
		public static float GetFloat(string key) { return GetFloat(key, 0); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
	}

	/// <summary>Resources.Load over src/Resources (copied beside the build): text files give a TextAsset, art a blank placeholder.</summary>
	public static class Resources
	{
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
		static string FindFile(string path)
		{
			string dir = Path.GetDirectoryName(Path.Combine(Root, path));
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
		}
		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			string file = FindFile(path);
			// A missing file gives a blank placeholder in this stub when a type is asked for,
			// unlike Unity, which returns null.
			if (file == null) return type == null ? null : Placeholder.Make(Path.GetFileName(path), type);
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".txt" || ext == ".bytes" || ext == ".json" || ext == ".csv" || ext == ".xml")
				return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			return Placeholder.Make(Path.GetFileName(path), type ?? Placeholder.TypeOf(ext));
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	/// <summary>The blank stand-ins for art that is not in this repository.</summary>
	internal static class Placeholder
	{
		internal static Type TypeOf(string ext)
		{
			switch (ext)
			{
				case ".png": case ".jpg": case ".tga": return typeof(Texture2D);
				case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
				case ".mat": return typeof(Material);
				case ".ttf": return typeof(Font);
				default: return typeof(GameObject);
			}
		}
		internal static Object Make(string name, Type type)
		{
			if (type == typeof(GameObject) || type == typeof(Object)) return Engine.CreateAsset(name);
			if (typeof(Component).IsAssignableFrom(type)) return Engine.CreateAsset(name).AddComponent(type);
			if (type == typeof(TextAsset)) return new TextAsset(new byte[0]) { name = name };
			Object o = type == typeof(Texture) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type);
			o.name = name;
			return o;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset(byte[] data) { this.data = data; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene { public string name { get { return Engine.sceneName; } } }
	public static class SceneManager
	{
		public static void LoadScene(string name) { Engine.LoadScene(name); }
		public static AsyncOperation LoadSceneAsync(string name) { return Engine.LoadScene(name); }
		public static Scene GetActiveScene() { return new Scene(); }
	}
}
