/*
 * Writes the talent DPS multiplier and the level at which it next rises into two optional labels,
 * each skipped when it is unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroTalentMultiplierUI : MonoBehaviour {

    [SerializeField] private Text m_multiplierText;
	[SerializeField] private Text m_nextLevelText;

	public void Show(BigInteger a_value, long a_nextLevel)
	{
        if(m_multiplierText != null)
        {
			// Prints "x", the value, a space and the localized DPS label.
			m_multiplierText.text = "x" + a_value.ToDisplayString() + " " + Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_dpsText.Text;
        }

        if(m_nextLevelText != null)
        {
			// Prints the localized level label, a space and the level number.
			m_nextLevelText.text = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_levelText.Text + " " + a_nextLevel;
        }
	}
}
