// Stand-in for UnityEngine.PlayerPrefs: a JSON file (playerprefs.json) under Engine.dataPath, loaded lazily.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, which writes on Save or at quit, every Set here rewrites the whole JSON file
	/// at once, and the values are reread whenever Engine.dataPath changes.
	/// </summary>
	public sealed class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Engine.dataPath, "playerprefs.json"); }
		}

		internal static void Forget()
		{
			values = null;
			loadedFrom = null;
		}

		/// <summary>Values are stored with a type mark: "s:" string, "i:" int, "f:" float.</summary>
		static Dictionary<string, string> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : null;
					values = values ?? new Dictionary<string, string>();
					loadedFrom = path;
				}
				return values;
			}
		}

		static string Get(string key, string mark)
		{
			string v;
			return Values.TryGetValue(key, out v) && v.StartsWith(mark) ? v.Substring(2) : null;
		}

		static void Set(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, "s:") ?? defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, "s:" + value);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, "i:");
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void SetInt(string key, int value)
		{
			Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string v = Get(key, "f:");
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void Save()
		{
			Directory.CreateDirectory(Engine.dataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
		}
	}
}
