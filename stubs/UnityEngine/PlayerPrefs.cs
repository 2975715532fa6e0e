// Stand-in for the Unity engine: PlayerPrefs, kept as a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		private static Dictionary<string, string> s_values;
		private static string s_path;

		private static Dictionary<string, string> Values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_values == null || s_path != path)
				{
					s_path = path;
					s_values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
				}
				return s_values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		/// <summary>
		/// Every value is kept as text, so a key set with SetString whose text parses as an integer
		/// reads back here; Unity keeps the types apart and returns the default.
		/// </summary>
		public static int GetInt(string key, int defaultValue) { string v; int i; return Values.TryGetValue(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue; }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v; float f; return Values.TryGetValue(key, out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue; }

		/// <summary>Writes the values to the file (the engine also saves on quit).</summary>
		public static void Save()
		{
			Dictionary<string, string> v = Values;
			Directory.CreateDirectory(Path.GetDirectoryName(s_path));
			File.WriteAllText(s_path, JsonSerializer.Serialize(v));
		}
	}
}
