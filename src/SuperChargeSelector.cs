/*
 * Shows a popup with a circular fill bar of Super Charge levels, plays an animation for the
 * ability's active augmentation and then destroys itself. Show creates the popup under the first
 * Canvas it finds and stores the ability and close callback. Init then writes each level's
 * modifier text and starts the ShowSelection coroutine. Every frame, LateUpdate runs Refresh,
 * which reads the selector bar's fillAmount to switch level indicators, move the fill effect
 * around a circle and update the jackpot text. SelectionFinalized, set midway through the
 * coroutine, turns the fill effect off and the chosen level's selection effect on. OnDisable calls
 * the close callback, which also runs when the coroutine destroys the popup.
 */
#define UNITY_IPHONE

using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class SuperChargeSelector : MonoBehaviour {
	/////////////////////////
	// INNER CLASSES
	/////////////////////////
	[Serializable]
	private class SuperChargeLevel {
		/// <summary>
		/// Compared in Refresh against the selector bar's fillAmount, so it uses the same scale;
		/// the level's indicator stays on while fill is at or above this value.
		/// </summary>
		[Tooltip("Amount of bar that must be filled to make this level active.")]
		[SerializeField] private float m_fillLevel;
		[Tooltip("Effect to trigger when the level is selected.")]
		[SerializeField] private GameObject m_selectionFX;
		[Tooltip("Text field for showing augmentation modifier.")]
		[SerializeField] private LocalizedText m_modifier;
		[Tooltip("UI element indicating whether the level is active.")]
		[SerializeField] private RectTransform m_activeIndicator; 
		/// <summary>
		/// ShowSelection picks one entry at random. If the list is empty, or the picked entry's
		/// trigger is empty, the popup is destroyed without waiting.
		/// </summary>
		[Tooltip("Randomized animation triggers for this level.")]
		[SerializeField] private List<SuperChargeAnimation> m_animations = new List<SuperChargeAnimation>();

		/// <summary>
		/// Timing for one animation: the intro wait ends the selection, and the outro wait runs
		/// before the popup is destroyed.
		/// </summary>
		[Serializable]
		public class SuperChargeAnimation {
			[SerializeField][Tooltip("Length of intro animation in seconds.")] private float m_introSeconds;
			[Tooltip("Length of outro animation in seconds.")][SerializeField] private float m_outroSeconds;
			[SerializeField][Tooltip("Trigger for the animation.")] private string m_trigger;

			public float IntroSeconds { get { return m_introSeconds; } }
			public float OutroSeconds { get { return m_outroSeconds; } }
			public string Trigger { get { return m_trigger; } }
		}

		public float FillLevel { get { return m_fillLevel; } }
		public GameObject SelectionFX { get { return m_selectionFX; } }
		public List<SuperChargeAnimation> AnimInfo { get { return m_animations; } }
		public LocalizedText Modifier { get { return m_modifier; } }
		public RectTransform ActiveIndicator { get { return m_activeIndicator; } }
	}

	/////////////////////////
	// CONSTANTS
	/////////////////////////
	private const int POPUP_TID = 447491574;
	private const float DEFAULT_FILL_AMOUNT = 0.005f;

	/////////////////////////
	// EDITOR VISIBLE
	/////////////////////////
	[SerializeField][Tooltip("Animator for the UI.")] private Animator m_animator;
	[Tooltip("Effect to play while filling the bar.")][SerializeField] private RectTransform m_fillFX;
	[Tooltip("UI elements for each Super Charge augmentation.")][SerializeField] private List<SuperChargeLevel> m_levels = new List<SuperChargeLevel>();
	[Tooltip("Image control to fill while selecting Super Charge level.")][SerializeField] private Image m_selectorBar;
	[SerializeField][Tooltip("Sound to play when a multiplier has been chosen")] private SpecificSoundGroup m_multiplierChosenSound;
	[Tooltip("Text field for showing the percent chance of getting the jackpot.")][SerializeField] private LocalizedText m_jackpotText;
	
	/////////////////////////
	// LOCAL
	/////////////////////////
	private float m_radius;
	/// <summary>
	/// False until the chosen animation's intro wait has passed. Refresh uses it to switch from the
	/// fill effect to the selection effect.
	/// </summary>
	private bool SelectionFinalized { get; set; }
	
	/////////////////////////
	// AbilityCustomizer
	/////////////////////////
	private AbilityCustomizer m_ability;
	/// <summary>
	/// Set by Show and called from OnDisable. It stays null, and is never called, when Show returns
	/// early.
	/// </summary>
	private Action OnClose;
	
	/////////////////////
	// LIFECYCLE METHODS
	/////////////////////
	private void OnEnable() {
		if (m_fillFX != null) {
			var rect = m_fillFX.transform.parent as RectTransform;
			// Half the parent's height is the radius of the circle that Refresh moves the fill
			// effect along.
			m_radius = rect.rect.height / 2f;
		}
	}

	private void LateUpdate() {
		// LateUpdate runs after the frame's Update and animation pass, so Refresh reads this
		// frame's values.
		Refresh();
	}

	private void OnDisable() {
		if (OnClose != null) {
			OnClose();
		}
	}

	/////////////////////
	// PUBLIC METHODS
	/////////////////////
	public void Refresh() {
		if (!isActiveAndEnabled) {
			return;
		}

		// Refresh is public. It does nothing until Show has assigned the ability.
		if (m_ability == null) {
			return;
		}
		
		// With no selector bar the fill counts as 0, so only levels with a threshold of 0 or less
		// show as active.
		float fill = m_selectorBar == null ? 0f : m_selectorBar.fillAmount;
		
		for (int i = 0; i < m_levels.Count; i++) {
			var level = m_levels[i];
			UIUtils.SetActive(level.ActiveIndicator, fill >= level.FillLevel);
		}

		if (m_ability != null) {
			// An index outside the list, for example -1, leaves every selection effect untouched.
			if (m_ability.ActiveAugmentation >= 0 && m_ability.ActiveAugmentation < m_levels.Count) {
				UIUtils.SetActive(m_levels[m_ability.ActiveAugmentation].SelectionFX, SelectionFinalized);
			}
		}
		
		if (m_fillFX != null) {
			UIUtils.SetActive(m_fillFX, !SelectionFinalized);

			// The angle starts at the top and runs counterclockwise. Fill 0 gives angle π/2,
			// position (0, r). Fill 0.25 gives π, position (-r, 0). Fill 1 returns to the top.
			var angle = Mathf.PI * 2f * fill;
			angle += Mathf.PI / 2f;
			Vector3 pos = Vector3.zero;
			pos.x = m_radius * Mathf.Cos(angle);
			pos.y = m_radius * Mathf.Sin(angle);
			m_fillFX.transform.localPosition = pos;
		}
		
		if (m_jackpotText != null && m_jackpotText.m_madLibs != null) {
			m_jackpotText.m_madLibs.AddArg("Amount", m_ability.GetJackpotAugmentationPercent());
			m_jackpotText.RefreshText();
		}

	}

	/// <summary>
	/// Returns without doing anything, and without calling OnClose, when the ability is null, no
	/// Canvas exists or the prefab can't be created.
	/// </summary>
	public static void Show(AbilityCustomizer a_ability, Action OnClose) {
		if (a_ability == null) {
			return;
		}
		
		var canvas = FindObjectOfType<Canvas>();
		if (canvas == null) {
			return;
		}
		var popup = AssetFactory.Instance().InstantiateComponent<SuperChargeSelector>(POPUP_TID);
		if (popup == null) {
			return;
		}
		
		EverUIUtils.SetParent(popup.GetComponent<RectTransform>(), canvas.transform, -1, true);
		popup.m_ability = a_ability;
		popup.OnClose = OnClose;
		
		// Init needs m_ability, so it must come after the assignments above.
		popup.Init();
	}

	/////////////////////
	// PRIVATE METHODS
	/////////////////////
	private void Init() {
		if (m_ability != null) {
			// Walks the augmentations in step with the levels. A level past the end of the
			// augmentations shows 1; for example, with 3 levels and 2 augmentations the third
			// level shows 1.
			var augs = m_ability.SuperChargeAugmentations.GetEnumerator();
			foreach (var level in m_levels) {
				var success = augs.MoveNext();
				UIUtils.SetMadlibArgs(level.Modifier, "MODIFIER", success == false ? 1 : (int)augs.Current, true);
			}
		}
		StartCoroutine(ShowSelection());
	}
	
	private IEnumerator ShowSelection() {
		// The body runs up to the first yield inside StartCoroutine. If nothing is animated,
		// Destroy is reached in that same call and SelectionFinalized stays false.
		SelectionFinalized = false;

		if (m_ability != null) {
			if (m_ability.ActiveAugmentation >= 0 && m_ability.ActiveAugmentation < m_levels.Count) {
				var level = m_levels[m_ability.ActiveAugmentation];
				if (!level.AnimInfo.IsNullOrEmpty()) {
					var anim = level.AnimInfo[UnityEngine.Random.Range(0, level.AnimInfo.Count)];
					if (!String.IsNullOrEmpty(anim.Trigger)) {
						UIUtils.SetTrigger(m_animator, anim.Trigger);
						yield return new WaitForSeconds(anim.IntroSeconds);
						// Set only after the intro wait, so the selection effect and the sound
						// start when the intro ends.
						SelectionFinalized = true;
						if (m_multiplierChosenSound != null) {
							m_multiplierChosenSound.Play();
						}
						yield return new WaitForSeconds(anim.OutroSeconds);
					}
				}
			}
		}
		// Destroying the object disables it, which fires OnDisable and the close callback.
		Destroy(this.gameObject);
	}
}
