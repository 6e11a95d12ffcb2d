// Stand-in for the SmartFoxServer 2X client's data types (Sfs2X.Entities.Data): real typed maps and arrays.
using System.Collections.Generic;

namespace Sfs2X.Entities.Data
{
	public interface ISFSObject
	{
		void PutInt(string key, int value);
		void PutLong(string key, long value);
		void PutFloat(string key, float value);
		void PutDouble(string key, double value);
		void PutBool(string key, bool value);
		void PutUtfString(string key, string value);
		void PutIntArray(string key, int[] value);
		void PutSFSArray(string key, ISFSArray value);
		void PutSFSObject(string key, ISFSObject value);
		int GetInt(string key);
		long GetLong(string key);
		float GetFloat(string key);
		double GetDouble(string key);
		bool GetBool(string key);
		string GetUtfString(string key);
		int[] GetIntArray(string key);
		ISFSArray GetSFSArray(string key);
		ISFSObject GetSFSObject(string key);
		bool ContainsKey(string key);
		string[] GetKeys();
	}

	public interface ISFSArray
	{
		int Count { get; }
		int Size();
		void AddSFSObject(ISFSObject value);
		ISFSObject GetSFSObject(int index);
	}

	public class SFSObject : ISFSObject
	{
		readonly Dictionary<string, object> data = new Dictionary<string, object>();
		public static SFSObject NewInstance() { return new SFSObject(); }
		public void PutInt(string key, int value) { data[key] = value; }
		public void PutLong(string key, long value) { data[key] = value; }
		public void PutFloat(string key, float value) { data[key] = value; }
		public void PutDouble(string key, double value) { data[key] = value; }
		public void PutBool(string key, bool value) { data[key] = value; }
		public void PutUtfString(string key, string value) { data[key] = value; }
		public void PutIntArray(string key, int[] value) { data[key] = value; }
		public void PutSFSArray(string key, ISFSArray value) { data[key] = value; }
		public void PutSFSObject(string key, ISFSObject value) { data[key] = value; }
		T Get<T>(string key) { object v; return data.TryGetValue(key, out v) && v is T ? (T)v : default(T); }
		public int GetInt(string key) { return Get<int>(key); }
		public long GetLong(string key) { return Get<long>(key); }
		public float GetFloat(string key) { return Get<float>(key); }
		public double GetDouble(string key) { return Get<double>(key); }
		public bool GetBool(string key) { return Get<bool>(key); }
		public string GetUtfString(string key) { return Get<string>(key); }
		public int[] GetIntArray(string key) { return Get<int[]>(key); }
		public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
		public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }
		public bool ContainsKey(string key) { return data.ContainsKey(key); }
		public string[] GetKeys() { return new List<string>(data.Keys).ToArray(); }

		/// <summary>A copy, as the wire would give the receiver.</summary>
		public SFSObject Copy()
		{
			// The copy is shallow: nested objects and arrays stay shared with the original,
			// whereas a real send serializes them, so the receiver gets its own.
			SFSObject c = new SFSObject();
			foreach (var p in data) c.data[p.Key] = p.Value;
			return c;
		}
	}

	public class SFSArray : ISFSArray
	{
		readonly List<ISFSObject> items = new List<ISFSObject>();
		public static SFSArray NewInstance() { return new SFSArray(); }
		public int Count { get { return items.Count; } }
		public int Size() { return items.Count; }
		public void AddSFSObject(ISFSObject value) { items.Add(value); }
		public ISFSObject GetSFSObject(int index) { return items[index]; }
	}
}
