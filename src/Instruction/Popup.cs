/*
 * Shows a tutorial instruction popup, decides when it should close, and can lift chosen UI objects
 * above a dark backdrop so they stand out. Open instantiates the right prefab, or a bare object
 * carrying ResultInstructionPopup, parents it and calls Init. Init registers the popup, hides it
 * and defers the rest of setup a frame through DelayInit. DelayInit switches the tab, waits out
 * screen animation, makes the popup visible, starts conditions, then runs OnInit, a first
 * UpdatePopup and StartAnimation, which launches highlighting. Each UpdatePopup call re-evaluates
 * close and cancel conditions. When they are met, CloseWindow runs the configured on-close
 * methods, unhooks conditions, puts lifted objects back and destroys the popup through OnClose.
 */
using Platform.Logging;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine.EventSystems;
using Logger = Platform.Logging.Logger;

namespace Instruction
{
	public class Popup : MonoBehaviour
	{
		/// <summary>
		/// Log category for the backdrop error only; the other log calls pass their own categories.
		/// </summary>
		private const string SUBSYSTEM = "Popup";

		#region delegate
		public delegate void Cleanup();
		public delegate void Cancel();
		#endregion

		#region variables
		public CanvasGroup m_canvasGroup;
		/// <summary>
		/// Shared by all instances: each popup adds itself in Init and removes itself in OnDestroy,
		/// and this class does nothing else with it.
		/// </summary>
		private static List<Popup> m_popups = new List<Popup>();
		/// <summary>
		/// Set when CloseWindow starts, and never cleared after that. It turns later CloseWindow,
		/// UpdatePopup, StartAnimation and UpdateBackdrop calls into no-ops, so teardown happens
		/// once.
		/// </summary>
		protected bool m_closing = false;
		protected SerializedList m_closeConditions;
		private SerializedList m_cancelConditions;
		protected PopupParams m_params;
		private GameObject m_backdrop;
		private Coroutine m_highlightCR;
		/// <summary>
		/// Maps each object lifted above the backdrop to its original sibling index (First) and
		/// parent (Second), so CloseWindow can put it back where it was.
		/// </summary>
		private Dictionary<GameObject, Tuple<int, Transform>> m_highlightObjects = new Dictionary<GameObject, Tuple<int, Transform>>();
		/// <summary>
		/// Per lifted object, an empty layout spacer left in its old parent. A layout group keeps
		/// the gap while the object sits elsewhere, and CloseWindow destroys the spacer.
		/// </summary>
		private Dictionary<GameObject, GameObject> m_placeholders = new Dictionary<GameObject, GameObject>();
		#endregion

		#region callbacks
		[HideInInspector]
		private Cleanup m_closeCallback;
		[HideInInspector]
		private Cancel m_cancelCallback;
		#endregion

		/// <summary>
		/// True only once every close condition has reported it can start and all of them were
		/// started; until then UpdatePopup retries instead of evaluating them.
		/// </summary>
		private bool m_startedCloseConditions = false;

		#region initialization
		/// <summary>
		/// Stores params and callbacks, registers the popup and hides it with alpha 0 until
		/// DelayInit finishes. It runs the configured results at once, then defers the rest by a
		/// frame.
		/// </summary>
		public void Init(PopupParams a_popupParams, Cleanup  a_closeCallback, Cancel a_cancelCallback)
		{
			m_params = a_popupParams;
			m_closeConditions = m_params.closeConditions;
			m_closeCallback = a_closeCallback;
			m_cancelConditions = m_params.cancelConditions;
			m_cancelCallback = a_cancelCallback;
			m_popups.Add(this);
			m_closing = false;
			if (m_canvasGroup != null)
			{
				m_canvasGroup.alpha = 0;
			}

			// Results run at open time, before any condition has started, not when the popup
			// closes.
			m_params.m_Results.RunResults(new EventParticipant());

			StartCoroutine(DelayInit());
		}

		/// <summary>
		/// Yields one frame first, so the tab switch and the animation check happen after the frame
		/// in which the popup was created.
		/// </summary>
		private IEnumerator DelayInit()
		{
			yield return null;

			// Show the correct category that related to this popup.
			if (GameScreen.Instance)
				GameScreen.Instance.ShowTab(m_params.m_forceTabSwitch);

			// Wait until the end of switching - delay a frame before checking if we still animating.
			if (Game.instance.IsScreenAnimating)
			{
				// While the screen is still animating, the backdrop is placed now so the dark
				// layer is up during the wait; SetHighlightedObjects positions it again later.
				int rootIndex = 0;
				var rootParent = FindRootParentInCanvas();
				UpdateBackdrop(rootParent, ref rootIndex);
				while (Game.instance.IsScreenAnimating)
				{
					yield return null;
				}
			}

			// The popup becomes visible only after any screen animation has ended.
			if (m_canvasGroup != null)
			{
				m_canvasGroup.alpha = 1;
			}

			// Close conditions may not be able to start yet and get retried from UpdatePopup;
			// cancel conditions start unconditionally.
			TryStartCloseConditions();
			foreach (PopupCondition cancelCondition in m_cancelConditions)
			{
				cancelCondition.Start();
			}

			// OnInit runs before the first UpdatePopup. If that update already closes the popup,
			// StartAnimation sees m_closing and skips OnOpen and highlighting.
			OnInit();
			UpdatePopup();
			StartAnimation();
			yield return null;
		}

		private void StartAnimation()
		{
			if (m_closing)  // don't animate if we're closing already
				return;

			OnOpen();
			// The handle is kept so CloseWindow can stop highlighting that is still waiting out
			// its delay.
			m_highlightCR = StartCoroutine(SetHighlightedObjects(m_params.m_dialogDelay));
		}
		#endregion

		#region highlighting
		/// <summary>
		/// Does nothing beyond the delay unless m_useBlackBackdrop is set. Each entry is a
		/// comma-separated spec chosen by its part count: one part names a scene object (or its
		/// clone), two parts "TIMEGATE,SELF" take the time gate entry, and three parts "panel,hero
		/// name,button" find a button inside a hero or ability panel. Other part counts are
		/// ignored.
		/// </summary>
		private IEnumerator SetHighlightedObjects(float a_delay)
		{
			// A zero delay skips the wait entirely.
			if (a_delay != 0)
			{
				yield return new WaitForSeconds(a_delay);
			}

			if (m_params.m_useBlackBackdrop)
			{
				// Let the wrapper switch the category before we grab the root.
				yield return new WaitForEndOfFrame();

				// We have a screen we want to show on top of - find the first root canvas parenting.
				var rootParent = FindRootParentInCanvas();
				// rootIndex receives the root's sibling slot from UpdateBackdrop. Example: root at
				// index 3 gives backdrop 3 and root 4; the first lifted object goes to 4 (root 5),
				// and a second goes to 4 again, below the first. rootIndex stays 0 when a black
				// screen parent is configured.
				var rootIndex = 0;
				UpdateBackdrop(rootParent, ref rootIndex);

				foreach (var name in m_params.m_objectsToHighlight)
				{
					var parts = name.Split(',');

					switch (parts.Length)
					{
					case 1:
						{
							var highlightObj = name.FindOrFindClone();
							// A missing object is skipped; break leaves only the switch, so the
							// loop moves on to the next spec.
							if (!highlightObj)
								break;
							var highlightTransform = highlightObj.transform;

							// store the original siblings and parent
							m_highlightObjects.Add(highlightObj, Tuple.New(highlightTransform.GetSiblingIndex(), highlightTransform.parent));

							// The spacer copies the object's rect size as LayoutElement minimums
							// and sits right after the object under the same parent.
							if (m_params.m_usePlaceholder)
							{
								GameObject placeholderObj = new GameObject("Placeholder");
								m_placeholders.Add(highlightObj, placeholderObj);

								RectTransform rectTransform = highlightObj.GetComponent<RectTransform>();
								if (rectTransform != null)
								{
									LayoutElement layoutElement = placeholderObj.AddComponent<LayoutElement>();
									layoutElement.minWidth = rectTransform.rect.width;
									layoutElement.minHeight = rectTransform.rect.height;
								}
								placeholderObj.transform.SetParent(highlightObj.transform.parent, false);
								placeholderObj.transform.SetSiblingIndex(highlightObj.transform.GetSiblingIndex() + 1);
							}

							// Runs over every object recorded so far, so with several specs the
							// earlier objects get Init called again.
							AnimateHighlight();

							// worldPositionStays true keeps the object visually in place while it
							// moves under the root's parent, directly above the backdrop.
							highlightTransform.SetParent(rootParent.parent, true);
							highlightTransform.SetSiblingIndex(rootIndex + 1);
						}
						break;
					case 2:
					{
						// The keyword match is case-insensitive; any other two-part spec is
						// ignored.
						if (parts[0].ToUpper() == "TIMEGATE" && parts[1].ToUpper() == "SELF")
						{
							GameObject highlightObj = Platform.Utility.MonoSingleton<TimeGateManager>.Instance.TutorialGetClientTimeGateEntry();
							if (!highlightObj)
								break;
							Transform highlightTransform = highlightObj.transform;

							// store the original siblings and parent
							m_highlightObjects.Add(highlightObj, Tuple.New(highlightTransform.GetSiblingIndex(), highlightTransform.parent));

							if (m_params.m_usePlaceholder)
							{
								GameObject placeholderObj = new GameObject("Placeholder");
								m_placeholders.Add(highlightObj, placeholderObj);

								RectTransform rectTransform = highlightObj.GetComponent<RectTransform>();
								if (rectTransform != null)
								{
									LayoutElement layoutElement = placeholderObj.AddComponent<LayoutElement>();
									layoutElement.minWidth = rectTransform.rect.width;
									layoutElement.minHeight = rectTransform.rect.height;
								}
								placeholderObj.transform.SetParent(highlightObj.transform.parent, false);
								placeholderObj.transform.SetSiblingIndex(highlightObj.transform.GetSiblingIndex() + 1);
							}

							AnimateHighlight();

							highlightTransform.SetParent(rootParent.parent, true);
							highlightTransform.SetSiblingIndex(rootIndex + 1);
						}
						break;
					}
					case 3:
						{
							var panelName = parts[0];
							var monikerName = parts[1];
							var buttonName = parts[2];

							var panelObj = GetPanel(panelName, monikerName);
							// Tries the exact button name first, then the name with Unity's
							// "(Clone)" suffix that instantiated objects receive.
							var highlight = panelObj.GetComponentWithName<Button>(buttonName, false);
							if (!highlight)
							{
								var cloneName = buttonName + "(Clone)";
								highlight = panelObj.GetComponentWithName<Button>(cloneName, false);
							}

							if (!highlight)
								break;

							if (highlight)
							{
								var highlightTransform = highlight.transform;

								// store the original siblings and parent
								m_highlightObjects.Add(highlight.gameObject, Tuple.New(highlightTransform.GetSiblingIndex(), highlightTransform.parent));

								// Panel buttons never get a spacer, even when m_usePlaceholder is
								// set.
								AnimateHighlight();

								highlightTransform.SetParent(rootParent.parent, true);
								highlightTransform.SetSiblingIndex(rootIndex + 1);
							}
						}
						break;
					}
				}
			} 

			// Cleared on finish, so CloseWindow only stops a coroutine that is still running.
			m_highlightCR = null;
		}

		/// <summary>
		/// Only objects carrying TutorialHighlightAnimation animate; CloseWindow calls Stop on the
		/// same component.
		/// </summary>
		private void AnimateHighlight()
		{
			if (m_params.m_animateHighlightedObjects)
			{
				// start highlight animation as is
				foreach (GameObject go in m_highlightObjects.Keys)
				{
					var animation = go.GetComponent<TutorialHighlightAnimation>();
					if (animation != null)
						animation.Init();
				}
			}
		}

		/// <summary>
		/// The panel type is matched case-insensitively, and the panel is picked among all panels
		/// under the UI canvas by its hero's DebugName. A failed match logs and returns null; an
		/// unknown type returns null without logging.
		/// </summary>
		private GameObject GetPanel(string a_paneltype, string a_heroname)
		{
			switch (a_paneltype.ToUpper())
			{
			case "HEROPANEL":
				var heropanels = Game.instance.uiManager.Canvas.GetComponentsInChildren<HeroPanel>();

				if (heropanels == null || heropanels.Length == 0)
				{
					Logger.LogError("TUTORIAL", "Failed to find any Hero Panels");
					return null;
				}

				var heropanel = heropanels.Find(panel => panel.Hero.DebugName == a_heroname);
				if (heropanel == null)
				{
					Logger.LogError("TUTORIAL", "Failed to find Hero Panel: " + a_heroname);
					return null;
				}

				return heropanel.gameObject;
			case "ABILITYPANEL":
				var abiltiypanels = Game.instance.uiManager.Canvas.GetComponentsInChildren<AbilityPanel>();
				if (abiltiypanels == null)
				{
					Logger.LogError("TUTORIAL", "Failed to find any Ability Panels");
					return null;
				}

				var abilitypanel = abiltiypanels.Find(panel => panel.Hero != null && panel.Hero.DebugName == a_heroname);
				if (abilitypanel == null)
				{
					Logger.LogError("TUTORIAL", "Failed to find Ability Panel: " + a_heroname);
					return null;
				}

				return abilitypanel.gameObject;
			}

			return null;
		}

		/// <summary>
		/// Walks up from the popup until the next parent is the hierarchy root or a root Canvas,
		/// and returns that last child. Example: RootCanvas &gt; Screen &gt; Panel &gt; Popup
		/// returns Screen.
		/// </summary>
		private Transform FindRootParentInCanvas()
		{
			var rootParent = transform;

			while (rootParent.root != rootParent.parent)
			{
				var canvas = rootParent.parent.gameObject.GetComponent<Canvas>();
				if (canvas != null && canvas.isRootCanvas)
					break;

				rootParent = rootParent.parent;
			}
			return rootParent;
		}

		#endregion
		protected virtual void OnInit()
		{
		}

		/// <summary>
		/// Keeps the shared list free of destroyed popups, whether or not CloseWindow ran.
		/// </summary>
		private void OnDestroy()
		{
			m_popups.Remove(this);
		}

		#region events
		protected virtual void OnOpen()
		{

		}

		/// <summary>
		/// All or nothing: if any close condition cannot start, none are started and the flag stays
		/// false for a later retry. An empty list succeeds at once.
		/// </summary>
		private void TryStartCloseConditions()
		{
			foreach (PopupCondition condition in m_closeConditions)
			{
				if (!condition.CanConditionStart())
					return;
			}
			foreach (PopupCondition condition in m_closeConditions)
			{
				condition.Start();
			}
			m_startedCloseConditions = true;
		}

		public virtual void UpdatePopup()
		{
			if (m_closing)
				return;

			if (!m_startedCloseConditions)
			{
				TryStartCloseConditions();
				if (!m_startedCloseConditions)
					return;
			}

			// Seed value: AND starts true and flips on the first unmet condition, while OR starts
			// false and flips on the first met one. Example: with [met, unmet], AND gives false
			// and OR gives true. Any other operator leaves it false.
			bool allConditionsMet = (m_params.m_closeConditionOperator == Operator.ROP_AND);

			foreach (PopupCondition condition in m_closeConditions)
			{
				if (m_params.m_closeConditionOperator == Operator.ROP_AND)
				{
					if (!condition.IsSatisfied())
					{
						allConditionsMet = false;
						break;
					}
				}
				else if (m_params.m_closeConditionOperator == Operator.ROP_OR)
				{
					if (condition.IsSatisfied())
					{
						allConditionsMet = true;
						break;
					}
				}
			}

			// An empty close list never closes here, even though AND would seed true.
			if (m_closeConditions.Count > 0)
			{
				if (allConditionsMet)
					CloseWindow();
			}
			
			// A result popup with no close conditions closes on its first update.
			if (m_params.m_resultPopup && m_closeConditions.Count == 0)
			{
				CloseWindow();
				return;
			}

			// is there a cancel condition that's been met - if so close
			foreach (PopupCondition condition in m_cancelConditions)
			{
				if (condition.IsSatisfied())
				{
					CloseWindow(true);
					return;
				}
			}
		}

		/// <summary>
		/// Order: on-close methods, the re-entry guard, condition cleanup, then OnClose, which by
		/// default fires a callback and schedules destruction. Only after that are lifted objects
		/// returned and the backdrop destroyed; this works because Unity's Destroy takes effect at
		/// the end of the frame.
		/// </summary>
		public void CloseWindow(bool a_cancelled = false)
		{
			if (m_closing)
				return;
			// On-close methods run for cancels as well as normal closes.
			CheckCallMethods(m_params);

			m_closing = true;

			foreach (PopupCondition condition in m_closeConditions)
			{
				condition.Cleanup();
			}

			foreach (PopupCondition condition in m_cancelConditions)
			{
				condition.Cleanup();
			}

			OnClose( a_cancelled);
			if (m_highlightCR != null)
			{
				StopCoroutine(m_highlightCR);
				m_highlightCR = null;
			}

			if (m_params.m_useBlackBackdrop)
			{
				foreach (var kv in m_highlightObjects)
				{
					// Objects destroyed while lifted test false and are skipped.
					if (kv.Key)
					{
						// The parent is restored before the sibling index, since the index only
						// means something inside the original parent.
						kv.Key.transform.SetParent(kv.Value.Second, true);
						kv.Key.transform.SetSiblingIndex(kv.Value.First);
						var animation = kv.Key.GetComponent<TutorialHighlightAnimation>();
						if (animation != null)
							animation.Stop();
						if (m_params.m_usePlaceholder)
						{
							GameObject placeholderObj;
							m_placeholders.TryGetValue(kv.Key, out placeholderObj);
							if (placeholderObj != null)
								Destroy(placeholderObj);
						}
					}
				}
				Destroy(m_backdrop);
				m_highlightObjects.Clear();
			}
		}

		protected virtual void OnClose(bool a_cancelled)
		{
			DestroyPopup(a_cancelled);
		}

		/// <summary>
		/// Calls the cancel or close callback only when its Target is non-null and, for Unity
		/// objects, not destroyed; Unity's Equals(null) is true for destroyed objects. Delegates to
		/// static methods have a null Target, so they are not called.
		/// </summary>
		protected virtual void DestroyPopup(bool a_cancelled = false)
		{
			if (a_cancelled)
			{
				if (m_cancelCallback != null && m_cancelCallback.Target != null)
				{
					if (!(m_cancelCallback.Target is UnityEngine.Object) ||
						!m_cancelCallback.Target.Equals(null))
					{
						m_cancelCallback();
					}
				}
			}
			else
			{
				if (m_closeCallback != null && m_closeCallback.Target != null)
				{
					if (!(m_closeCallback.Target is UnityEngine.Object) ||
						!m_closeCallback.Target.Equals(null))
					{
						m_closeCallback();
					}
				}
			}

			//If for any reason the callback has changed gameobjects then there is now an orphaned version
			//destory this game object to clean up.
			Destroy(gameObject);
		}
		#endregion

		/// <summary>
		/// Creates the backdrop once from m_floatingScreen and reuses it. With a black screen
		/// parent it goes last under that parent and a_index is untouched. Otherwise it takes
		/// a_rootParent's slot, pushing the root up one, and a_index returns that slot.
		/// </summary>
		private void UpdateBackdrop(Transform a_rootParent, ref int a_index)
		{
			if (!m_params.m_useBlackBackdrop || m_closing) 
				return;

			if (m_backdrop == null)
			{
				m_backdrop = Instantiate(m_params.m_floatingScreen);
				if (m_backdrop == null)
				{
					Logger.LogError(SUBSYSTEM, "Unable to instantiate backdrop");
					return;
				}
			}

			if(m_params.m_blackScreenParent != null)
			{
				m_backdrop.transform.SetParent(m_params.m_blackScreenParent.transform, false);
				m_backdrop.transform.SetAsLastSibling();
			}
			else
			{
				m_backdrop.transform.SetParent(a_rootParent.parent, false);
				a_index = a_rootParent.GetSiblingIndex();
				m_backdrop.transform.SetSiblingIndex(a_index);
			}

			// Parenting used worldPositionStays false, so this zeroes the position relative to the
			// new parent.
			m_backdrop.transform.localPosition = Vector2.zero;
		}

		#region utility
		/// <summary>
		/// The first set flag picks the type, in the order image, dialog, result. A result popup
		/// gets a new empty GameObject with ResultInstructionPopup instead of a prefab.
		/// </summary>
		public static Popup Open( PopupParams a_params, Transform a_parentTransform, GameObject a_dialogPopupObject, GameObject a_spritePopupObject, Cleanup a_closeCallback, Cancel a_cancelCallback)
		{
			GameObject popupObject = null;
			Popup popup = null;

			if (a_params.m_imagePopup)
			{
				popupObject = Instantiate(a_spritePopupObject );
				popup = popupObject.GetComponent<Popup>();
			}
			else if (a_params.m_dialogPopup)
			{
				popupObject = Instantiate(a_dialogPopupObject );
				popup = popupObject.GetComponent<Popup>();
			}
			else if (a_params.m_resultPopup)
			{
				popupObject = new GameObject();
				popup = popupObject.AddComponent<ResultInstructionPopup>();
			}

			// Parented before Init, so the popup is in its final hierarchy before DelayInit looks
			// for its root.
			popupObject.transform.SetParent(a_parentTransform, false);

			popup.Init(a_params, a_closeCallback, a_cancelCallback);

			return popup;
		}

		/// <summary>
		/// Null entries and entries without an object or method name are skipped; the rest run in
		/// list order.
		/// </summary>
		protected void CheckCallMethods(PopupParams a_params)
		{
			if(a_params.m_onCloseCallMethods == null || a_params.m_onCloseCallMethods.Count == 0)
				return;
			

			for(int i = 0;i < a_params.m_onCloseCallMethods.Count;i++)
			{
				CallMethod l_cm = a_params.m_onCloseCallMethods[i];
				if(l_cm == null || string.IsNullOrEmpty(l_cm.m_gameObjectName) || string.IsNullOrEmpty(l_cm.m_methodName))
					continue;

				RunCallMethod(l_cm);
			}
		}

		/// <summary>
		/// Finds an active object by name with GameObject.Find, then scans its components in order
		/// for the first public parameterless method whose name compares equal, and invokes it.
		/// Overloads with parameters never match, and a miss only logs.
		/// </summary>
		private void RunCallMethod(CallMethod a_method)
		{
			GameObject l_go = GameObject.Find(a_method.m_gameObjectName);

			if (l_go == null)
			{
				Logger.LogError("InstructionPopup", "no gameobject found with name " + a_method.m_gameObjectName);
				return;
			}

			Component[] l_components = l_go.GetComponents<Component>();

			if(l_components == null || l_components.Length == 0 )
				return;

			MethodInfo l_callMethod = null;
			Component l_callComponent = null;
			
			for(int i = 0; l_callMethod == null && i < l_components.Length; i++)
			{
				Component l_component = l_components[i];
				if(l_component == null)
					continue;

				MethodInfo[] l_methods = l_component.GetType().GetMethods();
				
				for(int j = 0; l_callMethod == null && j < l_methods.Length; j++)
				{
					MethodInfo l_method = l_methods[j];
					if(l_method == null)
						continue;

					if(l_method.GetParameters().Length != 0)
						continue;

					if(l_method.Name.CompareTo(a_method.m_methodName) == 0)
					{
						l_callMethod = l_method;
						l_callComponent = l_component;
					}
				}
			}
			
			if(l_callMethod != null)
			{
				l_callMethod.Invoke(l_callComponent, null);
			}
			else
			{
				Logger.LogError("InstructionPopup", string.Format("no method {0} found on game object {1}", a_method.m_methodName, a_method.m_gameObjectName));
			}
		}
		#endregion
	}
}
