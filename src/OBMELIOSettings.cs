/*
 * Holds network settings read from a bundled text resource named by Prefix, one value per line in
 * a fixed order, and exposes them as strings through a key indexer. Until Load runs, the indexer
 * returns the field defaults, and IsValid checks only the timeout text.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////

public class OBMELIOSettings : IAppSettings
{
	/// <summary>
	/// Settings for the network layer, read line by line from the bundled "OBMELIO" text resource.
	/// Fields keep their defaults when the resource is missing.
	/// </summary>
	private bool m_queueHardLimited = false;
	private bool m_alwaysOffline = false;
	private string m_requestTimeout = "20.0";
	private PreferredNetwork m_preferredNetwork = PreferredNetwork.WiFiOnly;
	private int m_queueDepth = 20;

	public static string Prefix 
	{
		get
		{
			return "OBMELIO";
		}
	}

	public void Load()
	{
		Stream stream = null;
		
		TextAsset textAsset = Resources.Load<TextAsset>(Prefix);
		if (textAsset != null)
		{
			stream = new MemoryStream(textAsset.bytes);
		}

		if (stream != null)
		{
			StreamReader streamReader = new StreamReader(stream);

			// Lines are read in this order: timeout, network enum name, always-offline flag, queue
			// depth and hard-limit flag. A missing later line falls back through ?? to "false" or
			// "20", so a three-line resource leaves a depth of 20 and hard limit false.
			m_requestTimeout = streamReader.ReadLine();
			m_preferredNetwork = (PreferredNetwork)Enum.Parse(typeof(PreferredNetwork), (streamReader.ReadLine()));
			m_alwaysOffline  = Boolean.Parse(streamReader.ReadLine()??"false");
			m_queueDepth = int.Parse( streamReader.ReadLine()??"20");
			m_queueHardLimited = Boolean.Parse(streamReader.ReadLine()??"false");

			streamReader.Close();
			stream.Close();
		}
	}

	public void PopulateDictionary(Dictionary<string, string> m_dict)
	{}

	public string GroupName
	{
		get
		{
			return "KI WWW";
		}
	}

	public bool IsValid
	{
		get
		{
			// Timeout must be a number
			Match match = Regex.Match(m_requestTimeout, @"^-?[0-9]*(?:\.[0-9]*)?$");
			// Matches the whole string as an optional minus, digits and an optional fraction, so
			// "20.0" and "-1.5" pass and "20s" fails.
			return match.Success;
		}
	}

	public string this[string a_key]
	{
		get 
		{
			// Keys are compared exactly and case-sensitively, bool values come back as "True" or
			// "False", and any other key yields an empty string.
			if(a_key == "Timeout")
			{
				return m_requestTimeout;
			}
			else if (a_key == "Network")
			{
				return m_preferredNetwork.ToString();
			}
			else if (a_key == "QueueDepth")
			{
				return m_queueDepth.ToString();
			}
			else if (a_key == "QueueHardLimited")
			{
				return m_queueHardLimited.ToString();
			}
			else if (a_key == "AlwaysOffline")
			{
				return m_alwaysOffline.ToString();
			}

			return string.Empty;
		}
	}
}
