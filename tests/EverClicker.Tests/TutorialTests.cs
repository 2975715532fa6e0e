/*
 * Tests the tutorial manager by handing the game client its ClientConstants, either the shipped
 * prefab or one built here around test data, and then posting triggers and running frames. Each
 * tutorial has one dialog step, and a press on the attack button closes it. TutorialData builds a
 * game rig with a combat manager, a dialog popup prefab and that button on the rig's canvas. Tests
 * add tutorial containers to the data before LoadedManager loads the manager. The cases are
 * completion of the shipped tutorial, a disabled tutorial sharing an event, one tutorial chained
 * on another's completion, and UI locked until a tutorial's step unlocks it.
 */
using System.Collections.Generic;
using System.Reflection;
using Instruction;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace EverClicker.Tests
{
	public class TutorialTests
	{
		/// <summary>
		/// The event that begins a tutorial unless a test passes another.
		/// </summary>
		private const ClickerTutorialEvents TRIGGER = ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENCOUNTER_ENEMY;

		/// <summary>
		/// The game's tutorial data as ClientConstants hands it on: prefabs (kept under an inactive
		/// holder, as assets are out of the scene) of tutorial containers, each with one dialog step
		/// closed by pressing the attack button.
		/// </summary>
		private sealed class TutorialData : System.IDisposable
		{
			public readonly GameRig Rig = new GameRig();
			public readonly TutorialDataObject Data;
			public readonly GameObject Holder;
			public readonly GameObject DialogPrefab;
			public readonly Button Attack;
			/// <summary>
			/// True only when no AssetFactory existed before this object asked for one, so Dispose
			/// destroys only a factory it brought about.
			/// </summary>
			private readonly bool m_ownsAssetFactory;

			/// <summary>
			/// With a_shipped, the game client gets the shipped ClientConstants prefab, which names the
			/// shipped tutorial data (Tutorial/TutorialData: tutorial 101 on meeting an enemy, one
			/// dialog step closed by pressing the attack button) that the tutorial manager loads.
			/// </summary>
			public TutorialData(bool a_shipped = false)
			{
				Rig.Game.Combat = new CombatManager();
				Holder = Rig.Keep(new GameObject("Prefabs"));
				Holder.SetActive(false);
				DialogPrefab = new GameObject("DialogPopup");
				DialogPrefab.AddComponent<Popup>();
				DialogPrefab.transform.SetParent(Holder.transform, false);

				GameObject attack = new GameObject("AttackButton");
				// The button is named "AttackButton" because each step's close condition matches
				// the button by that name.
				attack.transform.SetParent(Rig.Canvas.transform, false);
				Attack = attack.AddComponent<Button>();

				GameObject constants;
				if (a_shipped)
				{
					// Read before AssetFactory.Instance() is called, so it shows whether a factory
					// existed beforehand.
					m_ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;
					constants = AssetFactory.Instance().LoadAsset<GameObject>(GameClient.CLIENT_CONSTANTS_TID);
				}
				else
				{
					// Data is set only on this branch, so AddTutorial and the UI lock lists can be
					// used only with a_shipped false.
					Data = Rig.Keep(ScriptableObject.CreateInstance<TutorialDataObject>());
					constants = new GameObject("ClientConstants");
					constants.transform.SetParent(Holder.transform, false);
					ClientConstants clientConstants = constants.AddComponent<ClientConstants>();
					// The private field of ClientConstants that names the tutorial data is set
					// through reflection.
					GameRig.SetField(clientConstants, "m_tutorialDataObjectInstance", Data);
				}
				// The non-public ClientConstantsCallback is invoked through reflection with the
				// constants object, as when the client receives its constants.
				typeof(GameClient).GetMethod("ClientConstantsCallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameClient.Instance, new object[] { constants });
			}

			/// <summary>
			/// Builds one tutorial container prefab under the holder and registers it in Data. It
			/// has an optional start condition, does not pause gameplay, and has one dialog step
			/// closed by an attack press, with an optional result.
			/// </summary>
			public EverClickerPopupSequenceContainer AddTutorial(int a_id, bool a_disabled = false, ClickerTutorialEvents a_trigger = TRIGGER, PopupCondition a_start = null, Result a_result = null)
			{
				GameObject prefab = new GameObject("Tutorial" + a_id);
				prefab.transform.SetParent(Holder.transform, false);
				EverClickerPopupSequenceContainer container = prefab.AddComponent<EverClickerPopupSequenceContainer>();
				container.m_triggerEvent = a_trigger;
				if (a_start != null)
				{
					Inspect(container.m_sequenceParams.m_startConditions, a_start);
				}
				container.m_DisableTutorial = a_disabled;
				container.m_pausesGameplay = false;
				container.m_sequenceParams.m_id = a_id;
				container.m_sequenceParams.m_dialogPopupPrefab = DialogPrefab;
				PopupParams step = new PopupParams();
				step.m_dialogPopup = true;
				ButtonPressedCondition pressAttack = new ButtonPressedCondition();
				pressAttack.m_buttonNames.Add("AttackButton");
				Inspect(step.closeConditions, pressAttack);
				if (a_result != null)
				{
					Inspect(step.m_Results.m_results, a_result);
				}
				container.m_sequenceParams.m_steps.Add(step);
				Data.TutorialObjects.Add(container);
				return container;
			}

			/// <summary>Fills a serialized list as the editor stores it in the asset.</summary>
			public static void Inspect(SerializedList a_list, params object[] a_items)
			{
				string[] cache = null;
				// SerializerArray.Save fills the string cache from the items, and that cache
				// becomes the list's stored m_pListCache.
				SerializerArray.Save(new List<object>(a_items), ref cache);
				GameRig.SetField(a_list, "m_pListCache", cache);
			}

			/// <summary>
			/// Loads the manager's saved state first and only then initializes its popups from the
			/// tutorial data.
			/// </summary>
			public static EverClickerTutorialManager LoadedManager()
			{
				EverClickerTutorialManager manager = EverClickerTutorialManager.Instance;
				manager.LoadFromPersistence();
				manager.InitializePopups();
				return manager;
			}

			public void Dispose()
			{
				Rig.Dispose();
				if (m_ownsAssetFactory)
				{
					AssetFactory factory = AssetFactory.Instance();
					Singleton<AssetFactory>.DestroyInstance(factory);
					Object.DestroyImmediate(factory.gameObject);
				}
			}

			public void PressAttack()
			{
				// The pointer click goes through ExecuteEvents to the button's click handler, as a
				// real click would.
				ExecuteEvents.Execute(Attack.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			}
		}

		[Fact]
		public void TheFirstShippedTutorialBegunByItsEventCompletesWhenItsStepConditionHolds()
		{
			// With the shipped data the whole TutorialData is disposed, so a factory it brought
			// about is destroyed too.
			using (TutorialData tutorial = new TutorialData(true))
			{
				EverClickerTutorialManager manager = TutorialData.LoadedManager();
				List<EventParticipant> completions = new List<EventParticipant>();
				manager.OnTutorialCompleted += a_data => completions.Add(a_data);

				manager.PostTrigger(null, TRIGGER);
				GameRig.RunFrames(5);
				Assert.True(manager.IsTutorialRunning(101));
				Assert.NotNull(Object.FindObjectOfType<Popup>());

				tutorial.PressAttack();
				GameRig.RunFrames(5);
				Assert.True(manager.IsTutorialComplete(101));
				Assert.False(manager.IsTutorialRunning(101));
				Assert.Null(Object.FindObjectOfType<Popup>());
				EventParticipant completion = Assert.Single(completions);
				// The completion carries the finished container, whose sequence ID is 101.
				Assert.Equal(101, completion.GetDataByType<TutorialCompleteData>().m_container.m_sequenceParams.ID);
			}
		}

		[Fact]
		public void ADisabledTutorialDoesNotBeginWhenAnotherSharesItsEvent()
		{
			TutorialData tutorial = new TutorialData();
			using (tutorial.Rig)
			{
				tutorial.AddTutorial(101);
				// Tutorial 102 shares TRIGGER with 101 but is disabled.
				tutorial.AddTutorial(102, true);
				EverClickerTutorialManager manager = TutorialData.LoadedManager();
				Assert.True(manager.IsDisabled(102));

				manager.PostTrigger(null, TRIGGER);
				GameRig.RunFrames(5);
				tutorial.PressAttack();
				GameRig.RunFrames(5);
				Assert.True(manager.IsTutorialComplete(101));
				Assert.False(manager.IsTutorialRunning(102));
				// The disabled tutorial is neither running nor queued.
				Assert.Equal(0, manager.QueuedTutorialCount);
				Assert.Null(Object.FindObjectOfType<Popup>());
			}
		}

		[Fact]
		public void CompletingATutorialBeginsTheOneWaitingOnItsCompletion()
		{
			TutorialData tutorial = new TutorialData();
			using (tutorial.Rig)
			{
				tutorial.AddTutorial(101);
				// Tutorial 201 starts on the tutorial-completed event, but only once 101 is
				// complete.
				tutorial.AddTutorial(201, false, ClickerTutorialEvents.TUTORIAL_EVENT_ON_TUTORIAL_COMPLETED, new TutorialIDCondition { m_tutorialIDCompleted = 101 });
				EverClickerTutorialManager manager = TutorialData.LoadedManager();

				// Posting the completion event while 101 is unfinished fails 201's condition; the
				// queue count of 0 below shows it was not kept waiting.
				manager.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_TUTORIAL_COMPLETED);
				manager.PostTrigger(null, TRIGGER);
				GameRig.RunFrames(5);
				Assert.True(manager.IsTutorialRunning(101));
				Assert.Equal(0, manager.QueuedTutorialCount);

				tutorial.PressAttack();
				GameRig.RunFrames(5);
				// Completing 101 raises the completion event, and 201 now meets its condition and
				// begins.
				Assert.True(manager.IsTutorialRunning(201));
				tutorial.PressAttack();
				GameRig.RunFrames(5);
				Assert.True(manager.IsTutorialComplete(201));
				Assert.Null(Object.FindObjectOfType<Popup>());
			}
		}

		[Fact]
		public void UIKeptLockedUntilItsTutorialIsUnlockedByTheTutorialsStep()
		{
			TutorialData tutorial = new TutorialData();
			using (tutorial.Rig)
			{
				// The step's result unlocks the UI tied to tutorial 101.
				tutorial.AddTutorial(101, false, TRIGGER, null, new ResTutorialUnlockUIObject { m_tutorialID = 101 });
				GameObject tab = new GameObject("QuestTab");
				tab.transform.SetParent(tutorial.Rig.Canvas.transform, false);
				Button tabButton = tab.AddComponent<Button>();
				TutorialUIObjectBehavior lockable = tab.AddComponent<TutorialUIObjectBehavior>();
				// A lock list that holds the element named "QuestTab" locked until tutorial 101
				// unlocks it.
				UITutorialStateList locks = new UITutorialStateList { UnlockingTutorialID = 101 };
				TutorialData.Inspect(locks.m_uiTutorialStateList, new UITutorialState { State = TutorialObjUIState.Locked, m_UIElementName = "QuestTab" });
				tutorial.Data.UITutorialStateLists.Add(locks);
				EverClickerTutorialManager manager = TutorialData.LoadedManager();

				// Applying the lock lists disables both the button and the lockable behaviour.
				manager.RefreshLockedUI();
				GameRig.RunFrames(2);
				Assert.False(tabButton.interactable);
				Assert.False(lockable.Enabled);

				manager.PostTrigger(null, TRIGGER);
				GameRig.RunFrames(5);
				Assert.True(manager.IsTutorialRunning(101));
				// Both are unlocked while 101 is still running, before its step is closed.
				Assert.True(tabButton.interactable);
				Assert.True(lockable.Enabled);
			}
		}
	}
}
