using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AvatarSettings : IAppSettings
{
	#region Properties

	public static string Prefix { get { return "proj.Avatar"; } }

	public ReadOnlyCollection<string> SortingCategoryRegex
	{
		get { return m_sortingCategories.AsReadOnly(); }
	}

	#endregion

	#region Member Variables

	private List<string> m_sortingCategories = new List<string>();

	#endregion

	#region Methods

	#region Public
	public AvatarSettings()
	{
	}

	/// <summary>
	/// Loads the set of Avatar settings from the Resources folder.
	/// </summary>
	public void Load()
	{
		// Missing asset leaves the current list untouched; otherwise the list is replaced with one
		// regex per non-empty line.
		TextAsset textAsset = Resources.Load<TextAsset>("AvatarSettings");
		if(textAsset != null)
		{
			Stream byteStream = new MemoryStream(textAsset.bytes);

			if(byteStream != null)
			{
				using(StreamReader streamReader = new StreamReader(byteStream))
				{
					m_sortingCategories = new List<string>();
					while(!streamReader.EndOfStream)
					{
						string categoryRegex = streamReader.ReadLine();

						if(!string.IsNullOrEmpty(categoryRegex))
						{
							m_sortingCategories.Add(categoryRegex);
						}
					}
				}
			}
		}
	}
	#endregion

	#region PopulateDictionary
	public void PopulateDictionary(Dictionary<string, string> m_dict)
	{
	}
	#endregion

	#endregion
	#region IAppSettings
	/// <summary>
	/// Gets the name of the setting group.  Used to identify the setting type in shell commands.
	/// </summary>
	public string GroupName
	{
		get
		{
			return "Avatar";
		}
	}
	
	/// <summary>
	/// The Client class uses this to determine if it has been initialized but contains errors.  
	/// Not intended to be used by clients, so only implemented explicitly.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return true;
		}
	}
	/// <summary>
	/// Gets setting that is found to the given key.
	/// </summary>
	/// <param name="key">
	/// Case insensitive name of the setting to retrieve.
	/// </param>
	/// <value>
	/// Value of the key.  String.Empty is returned if the key is not found.
	/// </value>
	public string this[string a_key]
	{
		get
		{
			return string.Empty;
		}
	}
	#endregion
}
