/*
 * The stat is looked up once, in Start; the view then redraws itself from the stat's change event
 * until it is destroyed, when it unhooks that event.
 */
using UnityEngine;
using UnityEngine.UI;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Shows a BigInteger stat of GlobalStats.Table, found by name, in abbreviated form and redraws
/// it whenever the stat changes.
/// </summary>
public class BigIntegerStatDisplayView : MonoBehaviour
{
	[SerializeField]
	protected string m_statName;

	[SerializeField]
	protected Text m_text;

	private Stat<BigInteger> m_stat;

	protected virtual void Start()
	{
		// A missing table counts as a missing stat: both log the error and leave the text as it
		// was.
		m_stat = (GlobalStats.Table != null) ? GlobalStats.Table.GetStat<BigInteger>(m_statName) : null;
		if (m_stat == null)
		{
			Logger.LogError("BigIntegerStatDisplayView", "No BigInteger stat named " + m_statName);
			return;
		}
		m_stat.OnStatValueChangedEvent += OnStatValueChanged;
		UpdateStatText(m_stat.Value);
	}

	protected virtual void OnDestroy()
	{
		if (m_stat != null)
		{
			// Without this, the stat would keep calling OnStatValueChanged on a destroyed view.
			m_stat.OnStatValueChangedEvent -= OnStatValueChanged;
		}
	}

	private void OnStatValueChanged(BigInteger a_previous, BigInteger a_value)
	{
		UpdateStatText(a_value);
	}

	protected virtual void UpdateStatText(BigInteger a_value)
	{
		// m_text must be set in the inspector.
		m_text.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(a_value);
	}
}
