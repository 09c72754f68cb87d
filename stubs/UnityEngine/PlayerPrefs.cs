// Part of the Unity engine's plain stand-in: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> data;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		internal static void Reset() { data = null; }

		static Dictionary<string, object> Data
		{
			get
			{
				string file = FilePath;
				if (data != null && loadedFrom == file) return data;
				data = new Dictionary<string, object>();
				loadedFrom = file;
				if (File.Exists(file))
					foreach (string line in File.ReadAllLines(file))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string key = Encoding.UTF8.GetString(Convert.FromBase64String(p[1]));
						string val = Encoding.UTF8.GetString(Convert.FromBase64String(p[2]));
						if (p[0] == "i") data[key] = int.Parse(val, CultureInfo.InvariantCulture);
						else data[key] = val;
					}
				return data;
			}
		}

		static void Set(string key, object value)
		{
			Data[key] = value;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in data)
			{
				string kind = kv.Value is int ? "i" : "s";
				string val = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(kind).Append('\t').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Key)))
					.Append('\t').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(val))).Append('\n');
			}
			// Each Set rewrites the whole file at once, while Unity keeps changes in memory until
			// Save or quit; Save below does nothing.
			File.WriteAllText(loadedFrom, sb.ToString());
		}

		static T Get<T>(string key, T defaultValue) { object v; return Data.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static void Save() { }
	}
}
