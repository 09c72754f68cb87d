/*
 * Wraps the parser's object type with typed getters that fall back to defaults, and stores objects
 * as files. The getters convert through Convert with the invariant culture, so a number parsed as
 * long or double, or a numeric string, reads as any numeric type. WriteToFile and ReadFromFile
 * must use the same key, or null for both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TelteLor.MiniJSON
{
	// A JSON object. Missing keys read as null / 0 / false.
	public class JsonDic : Dictionary<string, object>
	{
		object Get(string key)
		{
			object v;
			TryGetValue(key, out v);
			return v;
		}

		public string GetString(string key)
		{
			object v = Get(key);
			return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public int GetInt(string key)
		{
			object v = Get(key);
			// Convert.ToInt32 rounds doubles to the nearest even integer, so 2.5 reads as 2 and
			// 3.5 as 4; values outside the int range throw OverflowException.
			return v == null ? 0 : Convert.ToInt32(v, CultureInfo.InvariantCulture);
		}

		public long GetLong(string key)
		{
			object v = Get(key);
			return v == null ? 0 : Convert.ToInt64(v, CultureInfo.InvariantCulture);
		}

		public double GetDouble(string key)
		{
			object v = Get(key);
			return v == null ? 0 : Convert.ToDouble(v, CultureInfo.InvariantCulture);
		}

		public bool GetBool(string key)
		{
			object v = Get(key);
			// Strings must read "true" or "false"; numbers read true when nonzero.
			return v != null && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
		}

		public List<object> GetArray(string key)
		{
			return Get(key) as List<object>;
		}

		public JsonDic GetDic(string key)
		{
			return Get(key) as JsonDic;
		}

		public void CopyFrom(JsonDic src)
		{
			Clear();
			if (src == null)
				return;
			foreach (KeyValuePair<string, object> kv in src)
				Add(kv.Key, kv.Value);
		}

		public string ConvertToString()
		{
			return Json.Serialize(this);
		}

		// The file holds the JSON text, encrypted with EncryptUtil when a key is given.
		public static JsonDic ReadFromFile(string path, string key)
		{
			if (!File.Exists(path))
				return null;
			byte[] data = File.ReadAllBytes(path);
			if (key != null)
				data = EncryptUtil.Decrypt(data, key);
			// Null when the text fails to parse or its top value is not an object, such as an
			// array.
			return Json.Deserialize(Encoding.UTF8.GetString(data)) as JsonDic;
		}

		public void WriteToFile(string path, string key)
		{
			byte[] data = Encoding.UTF8.GetBytes(ConvertToString());
			if (key != null)
				data = EncryptUtil.Encrypt(data, key);
			File.WriteAllBytes(path, data);
		}
	}
}
