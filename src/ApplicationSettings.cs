using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// All IAppSettings groups of the game, each loaded once and found by its static Prefix. A value
/// is asked for by its full name, "Prefix.Key" (e.g. "OBMELIO.Network").
/// </summary>
public class ApplicationSettings
{
	private Dictionary<string, IAppSettings> m_groups = new Dictionary<string, IAppSettings>();
	private Dictionary<string, string> m_values = new Dictionary<string, string>();

	public static ApplicationSettings Instance()
	{
		return Singleton<ApplicationSettings>.Instance();
	}

	public void OnCreateInstance()
	{
		foreach (Type type in typeof(IAppSettings).Assembly.GetCachedTypes())
		{
			if (type.IsAbstract || !typeof(IAppSettings).IsAssignableFrom(type))
			{
				continue;
			}
			PropertyInfo prefix = type.GetProperty("Prefix", BindingFlags.Public | BindingFlags.Static);
			if (prefix == null)
			{
				continue;
			}
			IAppSettings settings = (IAppSettings)Activator.CreateInstance(type);
			settings.Load();
			settings.PopulateDictionary(m_values);
			m_groups[(string)prefix.GetValue(null, null)] = settings;
		}
	}

	public IAppSettings GetSettingInstance(string a_prefix)
	{
		IAppSettings settings;
		m_groups.TryGetValue(a_prefix, out settings);
		return settings;
	}

	/// <summary>
	/// The value of "Prefix.Key": a value a group put into the dictionary, else the group with the
	/// longest matching prefix is asked for the rest of the name. string.Empty when unknown.
	/// </summary>
	public string this[string a_key]
	{
		get
		{
			string value;
			if (m_values.TryGetValue(a_key, out value))
			{
				return value;
			}
			for (int dot = a_key.LastIndexOf('.'); dot > 0; dot = a_key.LastIndexOf('.', dot - 1))
			{
				IAppSettings settings;
				if (m_groups.TryGetValue(a_key.Substring(0, dot), out settings))
				{
					return settings[a_key.Substring(dot + 1)];
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// The value converted to T (enums by name); default(T) when the setting is empty.
	/// </summary>
	public T GetValue<T>(string a_key)
	{
		string value = this[a_key];
		if (string.IsNullOrEmpty(value))
		{
			return default(T);
		}
		if (typeof(T).IsEnum)
		{
			return (T)Enum.Parse(typeof(T), value, true);
		}
		return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
	}
}
