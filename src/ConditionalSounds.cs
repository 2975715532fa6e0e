using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sounds a button plays when its action succeeds or fails, and a brief tint of its graphic
/// that marks a failure.
/// </summary>
public class ConditionalSounds : MonoBehaviour
{
	public string m_successSound;
	public int m_successSoundGroupID = Game.GenericSoundBankID;
	public string m_failureSound;
	public int m_failureSoundGroupID = Game.GenericSoundBankID;

	[SerializeField] private Color m_flashColor = Color.red;
	[SerializeField] private float m_flashTime = 0.2f;

	public void Flash()
	{
		Graphic graphic = GetComponent<Graphic>();
		if (graphic != null && isActiveAndEnabled)
		{
			StartCoroutine(FlashCR(graphic));
		}
	}

	private IEnumerator FlashCR(Graphic a_graphic)
	{
		Color color = a_graphic.color;
		a_graphic.color = m_flashColor;
		yield return new WaitForSeconds(m_flashTime);
		a_graphic.color = color;
	}
}
