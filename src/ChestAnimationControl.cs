using System.Collections;
using UnityEngine;

/// <summary>
/// A vault chest whose fill animation is scrubbed to show how full it is.
/// </summary>
public class ChestAnimationControl : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator;
	[SerializeField]
	private string m_fillState = "Fill";
	[SerializeField]
	private string m_showTrigger = "Show";
	[SerializeField]
	private string m_hideTrigger = "Hide";
	[SerializeField]
	private float m_animationDuration = 1.0f;

	public float AnimationDuration
	{
		get { return m_animationDuration; }
	}

	public void Show()
	{
		m_animator.SetTrigger(m_showTrigger);
	}

	public void Hide()
	{
		StopAllCoroutines();
		m_animator.SetTrigger(m_hideTrigger);
	}

	/// <summary>
	/// Plays the fill from empty to the fraction given (0..1) over AnimationDuration.
	/// </summary>
	public void PlayAnimationToPercentageOverDuration(float a_percentage)
	{
		StopAllCoroutines();
		StartCoroutine(FillCR(Mathf.Clamp01(a_percentage)));
	}

	private IEnumerator FillCR(float a_target)
	{
		m_animator.speed = 0.0f;
		for (float time = 0.0f; time < m_animationDuration; time += Time.deltaTime)
		{
			m_animator.Play(m_fillState, 0, a_target * time / m_animationDuration);
			yield return null;
		}
		m_animator.Play(m_fillState, 0, a_target);
	}
}
