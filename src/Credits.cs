/*
 * Holds the credits list; entries compare by name with string.Compare, and Contributors sorts the
 * serialized list in place on its first read only, so later changes to it are not re-sorted and a
 * null list throws on that first read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// To be used in all credits data objects in the game.
[Serializable]
public class CreditsEntry : IComparable<CreditsEntry>
{
	[SerializeField] private string m_Title = "TITLE";
	[SerializeField] private string m_Name = "FIRSTNAME LASTNAME";

	public string Title { get { return m_Title; } }
	public string Name { get { return m_Name; } }

	public int CompareTo( CreditsEntry a_obj )
	{
		return string.Compare( m_Name, a_obj.m_Name );
	}
}

public class Credits : TemplateObject
{
	// PUBLIC MEMBERS

	public List<CreditsEntry> Contributors
	{
		get
		{
			if ( !m_IsSorted )
			{
				m_Contributors.Sort();
				m_IsSorted = true;
			}
			return m_Contributors;
		}
	}

	// PRIVATE MEMBERS

	[SerializeField] private List<CreditsEntry> m_Contributors = null;

	private bool m_IsSorted = false;
}
