/*
 * Serialized list of gradient sets looked up by name or index; TextureBaker resolves
 * GlobalGradientTexture properties through it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (menuName = "ScriptableObjects/Gradient Sets Template")]
public partial class GradientSetsTemplate : TemplateObject
{
	[SerializeField] private List<GradientSet> m_gradientSets = new List<GradientSet>();

	public int FindGradientSetIndex(string n)
	{
		return m_gradientSets.FindIndex (
			delegate (GradientSet set)
		{
			// Case-insensitive comparison; FindIndex returns -1 when no set matches.
			return string.Compare (set.Name, n, true) == 0;
		}
		);
	}

	public GradientSet GetGradientSet (int p)
	{
		if (m_gradientSets == null || m_gradientSets.Count <= p || p < 0)
		{
			return null;
		}

		return m_gradientSets[p];
	}
}
