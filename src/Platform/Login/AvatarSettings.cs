/*
 * Supplies avatar settings: Load reads the AvatarSettings text resource line by line and keeps
 * each non-empty line, in file order, as a sorting category pattern exposed read-only. The other
 * settings members return fixed values, so any key lookup yields an empty string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;

namespace Platform.Login
{
	public class AvatarSettings : IAppSettings
	{
		public static string Prefix
		{
			get { return "proj.Avatar"; }
		}

		public ReadOnlyCollection<string> SortingCategoryRegex
		{
			get { return m_sortingCategories.AsReadOnly(); }
		}

		/// <summary>
		/// Loads data from database or elsewhere
		/// </summary>
		public void Load()
		{
			// we're just tryin to do a text file... no fancy thing...
			TextAsset file = Resources.Load<TextAsset>("AvatarSettings");
			// When the resource is missing, the list keeps whatever it held before.
			if (file != null)
			{
				Stream fileStream = new MemoryStream(file.bytes);
				if (fileStream != null)
				{
					using (StreamReader m_stdReader = new StreamReader(fileStream))
					{
						// now parse
						m_sortingCategories = new List<string>();
						while(m_stdReader.EndOfStream == false)
						{
							string line = m_stdReader.ReadLine();
							// Only empty lines are dropped; a line of spaces is kept.
							if (string.IsNullOrEmpty(line) == false)
							{
								m_sortingCategories.Add(line);
							}
						}
					}
				}
			}
		}

		private List<string> m_sortingCategories = new List<string>();

		public void PopulateDictionary(Dictionary<string, string> m_dict)
		{
		}

		public string GroupName
		{
			get	{ return "Avatar"; }
		}

		public bool IsValid
		{
			get	{ return true; }
		}

		public string this[string a_key]
		{		
			get	{ return String.Empty; }
		}
	}
}
