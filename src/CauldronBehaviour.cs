/*
 * Drives a cauldron's add-food animation and its level label. Start subscribes to locale changes
 * and fills in two things: the localized "LVL" caption and the level number taken from FeastHall.
 * OnDestroy unsubscribes. TriggerAddFoodAnimation sets a random Animator float and schedules a
 * reset under a fixed runnable ID. ResetAnimation, which also runs on enable, cancels that
 * runnable and zeroes the float.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;


public class CauldronBehaviour : MonoBehaviour
{
	private const string ADD_FOOD_ANIM = "AddFood";
	private const string ANIMATION_RESET_RUNNABLE_ID = "CauldronBehAnimReset";
	public Animator m_animator;
	[Tooltip("Number of add food animations. We use values 1 to (this + 1)")]
	public int m_randomAnimCount = 3;
	public TextMesh m_LevelNumber;
	
	public bool IsAnimating { get; private set; }
	
	private List<string> m_foodAnimations;
	
	private TextMesh m_lvl;
	
	private void Start()
	{
		if (m_animator != null)
			m_animator.gameObject.GetOrAddComponent<CauldronAnimationHelper>();
		
		if(Singleton<KILocale>.HasInstance)
		{
			Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
		}
		
		UpdateLevelText();

		if( m_lvl == null ) {
			// Falls back to the first child TextMesh whose GameObject is named "Lvl"; if there is
			// none, the caption is left alone.
			m_lvl = System.Array.Find( GetComponentsInChildren<TextMesh>(), a => a.gameObject.name == "Lvl" );
		}

		if( m_lvl ) {
			m_lvl.text = new LocalizationText("Cauldron","LVL").Text;
		}
	}
	
	protected void OnDestroy()
	{
		if(Singleton<KILocale>.HasInstance)
		{
			Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
		}
	}
	
	private void OnEnable()
	{
		ResetAnimation();
	}
	
	protected void OnLocaleChanged(CultureInfo a_cultureInfo, string a_isoCode)
	{
		if( m_lvl ) {
			m_lvl.text = new LocalizationText("Cauldron","LVL").Text;
		}
	}
	
	public void TriggerAddFoodAnimation()
	{
		if (IsAnimating)
			return;
		
		//Trigger animation
		int addFoodAnimInt = Random.Range(1, m_randomAnimCount + 1);
		// Integer Random.Range excludes its upper bound, so with the default count of 3 the float
		// is 1, 2 or 3; ResetAnimation returns it to 0.
		m_animator.SetFloat(ADD_FOOD_ANIM, addFoodAnimInt);
		IsAnimating = true;
		
		//Wait until animation is over, then reset values
		float waitTime = m_animator.GetCurrentAnimatorStateInfo(0).length;
		// Waits for the current state's length plus 1.5 s; the fixed ID lets ResetAnimation cancel
		// this pending wait.
		GameUtils.AddRunnable(WaitForAnimationEnd(waitTime), ANIMATION_RESET_RUNNABLE_ID);
	}
	
	private IEnumerator WaitForAnimationEnd(float a_waitTime)
	{
		yield return new WaitForSeconds(a_waitTime + 1.5f);
		ResetAnimation();
	}
	
	public void ResetAnimation()
	{
		Runnable.Cancel(ANIMATION_RESET_RUNNABLE_ID);
		
		UIUtils.SetFloat(m_animator, ADD_FOOD_ANIM, 0.0f);
		IsAnimating = false;
	}
	public void UpdateLevelText()
	{
		
		if (FeastHall.m_instance == null)
		{
			return;
		}
		
		string levelText = FeastHall.m_instance.CauldronLevel.ToString();
		SetLevelText(levelText);
	}
	
	public void SetLevelText(string a_levelText)
	{
		if (a_levelText == null)
			return;
		
		if (m_LevelNumber != null)
			m_LevelNumber.text = a_levelText;
	}
	
	
}
