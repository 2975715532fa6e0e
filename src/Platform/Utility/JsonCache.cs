using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Platform.Utility
{
	/// <summary>
	/// Keeps one object per prefix and account (CID) as a JSON file in the device storage, with the
	/// last one read or written kept in memory too.
	/// </summary>
	public static class JsonCache<T> where T : class
	{
		private static Dictionary<string, T> sm_cache = new Dictionary<string, T>();

		/// <summary>The object from memory, else from storage; null when there is none.</summary>
		public static T GetFromCID(string a_prefix, string a_cid)
		{
			T value;
			if (sm_cache.TryGetValue(Key(a_prefix, a_cid), out value))
			{
				return value;
			}
			return LoadFromStorage(a_prefix, a_cid);
		}

		/// <summary>The object read from storage; null when there is none or it cannot be read.</summary>
		public static T LoadFromStorage(string a_prefix, string a_cid)
		{
			string key = Key(a_prefix, a_cid);
			string path = FilePath(key);
			if (!File.Exists(path))
			{
				return null;
			}
			try
			{
				T value = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
				sm_cache[key] = value;
				return value;
			}
			catch (Exception e)
			{
				Platform.Logging.Logger.LogError("JsonCache", "Failed to read " + path + ": " + e.Message);
				return null;
			}
		}

		public static bool SaveToStorage(T a_value, string a_prefix, string a_cid)
		{
			string key = Key(a_prefix, a_cid);
			string path = FilePath(key);
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, JsonConvert.SerializeObject(a_value));
				sm_cache[key] = a_value;
				return true;
			}
			catch (Exception e)
			{
				Platform.Logging.Logger.LogError("JsonCache", "Failed to write " + path + ": " + e.Message);
				return false;
			}
		}

		public static void Delete(string a_prefix, string a_cid)
		{
			string key = Key(a_prefix, a_cid);
			sm_cache.Remove(key);
			File.Delete(FilePath(key));
		}

		private static string Key(string a_prefix, string a_cid)
		{
			return a_prefix + (a_cid ?? string.Empty);
		}

		private static string FilePath(string a_key)
		{
			return Path.Combine(Application.persistentDataPath, "JsonCache", a_key + ".json");
		}
	}
}
