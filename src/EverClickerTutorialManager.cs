/*
 * Keeps track of which tutorial sequences are registered, running, completed and saved, and adds
 * two tutorial results that change the UI. LoadFromPersistence restores completed IDs and
 * in-progress states. InitializePopups then registers the container definitions from the client
 * constants into a map keyed by trigger event; LoadFromPersistence must run first because its
 * IsDataLoaded flag decides whether completed tutorials are skipped. PostTrigger looks up the
 * containers for an event and instantiates each one's prefab under the UI canvas.
 * MarkTutorialComplete raises OnTutorialCompleted, records the ID, logs the elapsed time to
 * analytics and rewrites the saved snapshot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using Platform.Analytics;
using Instruction;

public class EverClickerTutorialManager : TutorialManager
{
	/// <summary>
	/// Subsystem tag passed to the logger in TriggerTutorial.
	/// </summary>
	public const string SUB_SYSTEM = "TutorialManager";

	/// <summary>
	/// Snapshot built from scratch by WriteToPersistence and read by LoadFromPersistence; both
	/// sides drop zero IDs.
	/// </summary>
	[Serializable]
	public class PersistedData 
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_markAllTutorialsSeen = false;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<int> m_completedTutorialIDs = new List<int>();
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<PersistedTutorialState> m_tutorialState = new List<PersistedTutorialState>();
	}

	/// <summary>
	/// Resume point for an unfinished tutorial: the event it was registered under and the step it
	/// reached, so RestartTutorial can find its container again.
	/// </summary>
	[Serializable]
	public class PersistedTutorialState
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_TutorialID = 0;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_CurrentTutorialStep = 0;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public ClickerTutorialEvents m_triggerEvent = ClickerTutorialEvents.TUTORIAL_EVENT_NONE;
	}

	/// <summary>
	/// Set only when LoadFromPersistence found a saved snapshot, and reset by Clear;
	/// LoadPopupObjects uses it to decide between skipping completed tutorials and writing a first
	/// save.
	/// </summary>
	private bool IsDataLoaded;
	private bool MarkPopupForRemoval;
	private bool PurgeList;
	/// <summary>
	/// When true, IsTutorialComplete reports every ID as complete, whatever m_viewedTutorialIDs
	/// holds.
	/// </summary>
	public bool m_markAllTutorialsSeen = false;
	public List<int> m_viewedTutorialIDs = new List<int>();
	protected List<PersistedTutorialState> m_persistedTutorialState = new List<PersistedTutorialState>();
	/// <summary>
	/// Enabled containers grouped by trigger event; filled by AddControllers and read by
	/// TriggerTutorial and FindActiveSequence.
	/// </summary>
	protected Dictionary<ClickerTutorialEvents, List<UIPopupSequenceContainer>> m_activeTutorialMap = new Dictionary<ClickerTutorialEvents, List<UIPopupSequenceContainer>>();
	/// <summary>
	/// Unlocking tutorial ID mapped to the UI objects it governs; CollectLockedUIObjects adds each
	/// ID only once.
	/// </summary>
	protected Dictionary<int, List<GameObject>> m_LockedUIObjectsMap = new Dictionary<int, List<GameObject>>();
	/// <summary>
	/// IDs of containers flagged disabled at registration; BeginTutorial and the UI lock pass both
	/// check it.
	/// </summary>
	public List<int> m_disabledTutorialIds = new List<int>();
	/// <summary>
	/// Server time at which each tutorial's prefab was instantiated, read by MarkTutorialViewed to
	/// compute the completion duration.
	/// </summary>
	protected Dictionary<int, DateTime> m_activeTutorialStartTimes = new Dictionary<int, DateTime>();

	public delegate void OnTutorialCompletedHandler(EventParticipant a_data = null);

	public event OnTutorialCompletedHandler OnTutorialCompleted
	{
		add { m_OnTutorialCompleted += value; }
		remove { m_OnTutorialCompleted -= value; }
	}

	private event OnTutorialCompletedHandler m_OnTutorialCompleted;

	public FightData CurrentFight
	{ 
		get { return Game.instance.Combat.CurrentFight; }
	}

	public List<PopupSequenceController> StartableTutorialPopups
	{
		get { return m_startableTutorialPopups; }
	}

	public PopupSequenceController CurrentTutorial
	{
		get { return m_activePopup; }
	}

	public bool IsDisabled(int id)
	{
		if (m_disabledTutorialIds.Contains(id)) { return true; }
		return false;
	}

	public Dictionary<int, List<GameObject>> LockedUIObjectsMap
	{
		get { return m_LockedUIObjectsMap; }
	}

	/// <summary>
	/// Kills the active popup and empties the startable list, but keeps viewed IDs, the event map
	/// and the lock map, unlike Clear.
	/// </summary>
	public void Cleanup()
	{
		if (m_activePopup != null)
		{
			m_activePopup.ForceKill();
			m_activePopup = null;
		}

		m_startableTutorialPopups.Clear();
	}

	/// <summary>
	/// Yields null when the base singleton is not an EverClickerTutorialManager, because of the as
	/// cast.
	/// </summary>
	static public EverClickerTutorialManager Instance
	{
		get
		{ 
			TutorialManager manager = TutorialManager.Instance;
			return manager as EverClickerTutorialManager;
		}
	}

	public override void Update()
	{
		base.Update();

		if (!CanUpdateTutorials())
			return;

		if (MarkPopupForRemoval == true)
		{
			MarkPopupForRemoval = false;
		}

		if (PurgeList == true)
		{
			PurgeList = false;
		}
	}

	/// <summary>
	/// Moving the active popup into the startable list means WriteToPersistence saves it as
	/// unfinished; listeners then get the completion event with null data.
	/// </summary>
	public void TransitionToGame()
	{
		if (m_activePopup != null)
		{
			m_startableTutorialPopups.Add(m_activePopup);
			MarkPopupForRemoval = true;
		}

		if (m_OnTutorialCompleted != null)
			m_OnTutorialCompleted(null);
	}

	private EverClickerPopupSequenceContainer FindActiveSequence(EverClickerUIPopupController a_controller) {
		return FindActiveSequence(a_controller.TriggerEvent, a_controller.m_sequenceParams.ID);
	}

	/// <summary>
	/// Returns null when nothing is registered for the event, when no entry has the ID, or when the
	/// match is not an EverClickerPopupSequenceContainer.
	/// </summary>
	public EverClickerPopupSequenceContainer FindActiveSequence(ClickerTutorialEvents a_event, int a_tutorialID) {
		List<UIPopupSequenceContainer> popupsForEvent = null;
		if (!m_activeTutorialMap.TryGetValue(a_event, out popupsForEvent)) {
			return null;
		}

		EverClickerPopupSequenceContainer container = popupsForEvent.Find((UIPopupSequenceContainer popup) => { return popup.m_sequenceParams.ID == a_tutorialID; }) as EverClickerPopupSequenceContainer;
		return container;
	}

	/// <summary>
	/// Searches every event's list; if the same ID is registered under several events, the first
	/// list in dictionary enumeration order wins.
	/// </summary>
	private EverClickerPopupSequenceContainer FindActiveSequence(int a_tutorialID) {
		EverClickerPopupSequenceContainer container = null;
		foreach (var sequenceList in m_activeTutorialMap) {
			container = sequenceList.Value.Find((UIPopupSequenceContainer popup) => { return popup.m_sequenceParams.ID == a_tutorialID; }) as EverClickerPopupSequenceContainer;
			if (container != null)
				return container;
		}
		return null;
	}

	/// <summary>
	/// Controllers of other types are ignored entirely. The event goes out before the ID is
	/// recorded, so listeners receive the matching container while the tutorial still counts as
	/// incomplete.
	/// </summary>
	public override void MarkTutorialComplete(PopupSequenceController a_tutorial)
	{
		EverClickerUIPopupController controller = a_tutorial as EverClickerUIPopupController;
		if (controller == null)
			return;

		// Invoke event to unlock anything that was locked during this tutorial's intialize event.
		EventParticipant participant = new EventParticipant();
		TutorialCompleteData data = participant.GetRequiredDataByType<TutorialCompleteData>();
		data.m_container = FindActiveSequence(controller);

		if (m_OnTutorialCompleted != null)
			m_OnTutorialCompleted(participant);

		// Mark it as complete
		MarkTutorialViewed(a_tutorial.ID);
		WriteToPersistence();
	}

	/// <summary>
	/// Same sequence as the controller overload, but listeners receive null instead of a
	/// participant carrying the container.
	/// </summary>
	public override void MarkTutorialComplete(int a_tutorialID) {
		// Invoke event to unlock anything that was locked during this tutorial's intialize event.
		if (m_OnTutorialCompleted != null)
			m_OnTutorialCompleted(null);

		// Mark it as complete
		MarkTutorialViewed(a_tutorialID);
		WriteToPersistence();
	}

	/// <summary>
	/// IDs of zero or below, and IDs already complete, are ignored, so repeat calls add no
	/// duplicates and log analytics only once. This also records nothing while
	/// m_markAllTutorialsSeen is true. With no recorded start time the elapsed time is 0; a start
	/// at 10:00:00 and a completion at 10:01:30 logs 90 seconds.
	/// </summary>
	private void MarkTutorialViewed(int a_tutorialID)
	{
		if (a_tutorialID > 0 && !IsTutorialComplete(a_tutorialID))
		{
			m_viewedTutorialIDs.Add(a_tutorialID);
			// Fires any containers registered for the completion event; the ID is already in the
			// list, so this tutorial now counts as complete.
			Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_TUTORIAL_COMPLETED);
			DateTime nowTime = PelletixServerTime.Instance.GetServerTime();
			DateTime start = (!m_activeTutorialStartTimes.ContainsKey(a_tutorialID)) ? nowTime : m_activeTutorialStartTimes[a_tutorialID];
			double elapsedTime = (nowTime - start).TotalSeconds;
			Singleton<Analytics>.Instance().LogEvent("TUTORIAL_COMPLETE", a_tutorialID, elapsedTime);
		}
	}

	public bool IsTutorialRunning(int a_tutorialID)
	{
		return (m_activePopup != null && m_activePopup.ID == a_tutorialID);
	}

	public override bool IsTutorialComplete(int a_tutorialID)
	{
		return m_markAllTutorialsSeen || m_viewedTutorialIDs.Contains(a_tutorialID);
	}

	public override Transform GetDefaultPopupParentTransform()
	{
		return base.GetDefaultPopupParentTransform();
	}

	#region ** Tutorials ** Load/Save

	public void RefreshLockedUI()
	{
		CollectLockedUIObjects();
	}

	/// <summary>
	/// The state entries come from the active popup only once it is complete, and from every
	/// startable popup; SaveTutorialStateToDataObject skips controllers that are not
	/// EverClickerUIPopupController. Zero IDs are left out of the completed list.
	/// </summary>
	public void WriteToPersistence()
	{
		PersistedData container = new PersistedData();

		// If the current active tutorial is complete we want to persist all of its data
		if (m_activePopup != null && IsTutorialComplete(m_activePopup.ID))
			SaveTutorialStateToDataObject(m_activePopup as EverClickerUIPopupController, container);

		// Write extra stuff for persistence
		container.m_markAllTutorialsSeen = m_markAllTutorialsSeen;

		foreach (int viewedTutorialId in m_viewedTutorialIDs)
		{
			if (viewedTutorialId != 0)
				container.m_completedTutorialIDs.Add(viewedTutorialId);
		}

		foreach (PopupSequenceController unfinishedPopup in m_startableTutorialPopups)
			SaveTutorialStateToDataObject(unfinishedPopup as EverClickerUIPopupController, container);
		
		// Serialize
		Singleton<PersistenceManager>.Instance().SaveObject(container, null);
	}

	private void SaveTutorialStateToDataObject(EverClickerUIPopupController a_everClickerController, PersistedData a_container)
	{
		if (a_everClickerController == null)
			return;

		PersistedTutorialState state = new PersistedTutorialState();
		state.m_triggerEvent = a_everClickerController.TriggerEvent;
		state.m_TutorialID = a_everClickerController.ID;
		state.m_CurrentTutorialStep = a_everClickerController.CurrentStep;
		a_container.m_tutorialState.Add(state);
	}

	/// <summary>
	/// Clear runs first, so loaded data replaces memory instead of merging. With no saved object,
	/// IsDataLoaded stays false and LoadPopupObjects later registers everything and writes a fresh
	/// save.
	/// </summary>
	public void LoadFromPersistence()
	{
		Clear();

		PersistedData container = Singleton<PersistenceManager>.Instance().GetObject<PersistedData>(null, false);
		if (container != null)
		{
			m_markAllTutorialsSeen = container.m_markAllTutorialsSeen;
			foreach (int completedTutorialId in container.m_completedTutorialIDs)
			{
				if (completedTutorialId != 0)
					m_viewedTutorialIDs.Add(completedTutorialId);
			}

			foreach (PersistedTutorialState state in container.m_tutorialState)
			{
				if (state.m_TutorialID != 0)
					m_persistedTutorialState.Add(state);
			}

			IsDataLoaded = true;
		}
	}

	/// <summary>
	/// After Clear every list is empty and the flag is false, so this overwrites saved progress
	/// with an empty snapshot.
	/// </summary>
	public void ResetPersistence()
	{
		Clear();
		WriteToPersistence();
	}

	public void PostTrigger(EventParticipant a_participant, ClickerTutorialEvents a_event)
	{
		if (a_event == ClickerTutorialEvents.TUTORIAL_EVENT_NONE)
			return;

		TriggerTutorial(a_participant, a_event);
	}

	/// <summary>
	/// Includes inactive objects because of the true argument; returns an empty array, not null,
	/// when the game, UI manager or canvas is missing.
	/// </summary>
	public Transform[] CollectUIElements()
	{
		List<Transform> arr = new List<Transform>();

		if (Game.instance && Game.instance.uiManager && Game.instance.uiManager.Canvas)
		{
			TutorialUIObjectBehavior[] transformArr = Game.instance.uiManager.Canvas.transform.GetComponentsInChildren<TutorialUIObjectBehavior>(true);
			foreach (TutorialUIObjectBehavior beh in transformArr)
			{
				arr.Add(beh.gameObject.transform);
			}
		}

		return arr.ToArray();
	}

	// Recreates any tutorials that were running when game closed
	private void RestartTutorials()
	{
		foreach (PersistedTutorialState state in m_persistedTutorialState)
		{
			RestartTutorial(state);
		}
	}

	/// <summary>
	/// Lists whose unlocking ID is already mapped are skipped, so repeat calls through
	/// RefreshLockedUI only add new IDs until Clear empties the map.
	/// </summary>
	private void CollectLockedUIObjects()
	{
		if (!GameClient.Instance.ClientConstants)
			return;

		List<UITutorialStateList> stateList = GameClient.Instance.ClientConstants.TutorialDataObject.UITutorialStateLists;

		Transform[] transformArr = CollectUIElements();
		if (transformArr == null)
			return;

		foreach (UITutorialStateList list in stateList)
		{
			if (m_LockedUIObjectsMap.ContainsKey(list.UnlockingTutorialID))
				continue;

			List<GameObject> uiElements = list.CollectUIElements(transformArr);
			m_LockedUIObjectsMap.Add(list.UnlockingTutorialID, uiElements);
		}
	}

	public void InitializePopups()
	{
		if(GameClient.Instance.ClientConstants)
			LoadPopupObjects(GameClient.Instance.ClientConstants.TutorialDataObject);
	}

	/// <summary>
	/// With loaded data, completed tutorials are never registered. Without it, all tutorials are
	/// registered and a save is written, so the next load takes the first branch.
	/// </summary>
	private void LoadPopupObjects(TutorialDataObject a_tutorialDataObj)
	{
		if (IsDataLoaded)  // We've loaded data from our persistence file, we want to setup UI, which is unlocked based on our loaded data
		{
			foreach (var container in a_tutorialDataObj.TutorialObjects)
			{
				if (container != null && !IsTutorialComplete(container.m_sequenceParams.ID))
					AddControllers(container);
			}
		}
		else  // We did NOT load data, lets make sure our persistence file gets updated with data
		{
			foreach (var container in a_tutorialDataObj.TutorialObjects)
			{
				if (container != null)
					AddControllers(container);
			}

			WriteToPersistence();
		}
	}

	/// <summary>
	/// A disabled container is never registered for its event; its ID is recorded as disabled, so
	/// BeginTutorial rejects it.
	/// </summary>
	private void AddControllers(UIPopupSequenceContainer a_popupParamsContainer)
	{
		EverClickerPopupSequenceContainer container = a_popupParamsContainer as EverClickerPopupSequenceContainer;
		if (container == null)
			return;

		ClickerTutorialEvents evt = container.m_triggerEvent;
		List<UIPopupSequenceContainer> popupsForEvent = null;
		// An enabled container is appended to its event's list or starts a new list; no duplicate
		// check is made, so registering the same container again adds a second entry.
		if (container.m_DisableTutorial == false && m_activeTutorialMap.TryGetValue(evt, out popupsForEvent))
		{
			if (popupsForEvent != null)
				popupsForEvent.Add(a_popupParamsContainer);
		}
		else
		{
			if(container.m_DisableTutorial == false)
			{
				popupsForEvent = new List<UIPopupSequenceContainer>();
				popupsForEvent.Add(a_popupParamsContainer);
				m_activeTutorialMap.Add(evt, popupsForEvent);
			}
			else
			{
				m_disabledTutorialIds.Add(container.m_sequenceParams.ID);
			}
		}
	}

	/// <summary>
	/// For each container registered for the event: skip it if it cannot show or initialize, or if
	/// it is already the active popup. A startable controller with the same ID ends the whole loop,
	/// so later containers in the list are not considered.
	/// </summary>
	private void TriggerTutorial(EventParticipant a_participant, ClickerTutorialEvents a_event)
	{
		List<UIPopupSequenceContainer> popupsForEvent = null;
		if (!m_activeTutorialMap.TryGetValue(a_event, out popupsForEvent))
			return;

		foreach (UIPopupSequenceContainer container in popupsForEvent)
		{
			if (container.ShouldShowTutorial() == false || container.CanCompleteInitialization() == false)
				continue;

			if (m_activePopup != null && m_activePopup.ID == container.m_sequenceParams.ID)
				continue;

			foreach (PopupSequenceController controller in m_startableTutorialPopups)
			{
				if (controller != null && controller.ID == container.m_sequenceParams.ID)
				{
					Platform.Logging.Logger.LogStatus(SUB_SYSTEM, "TriggerTutorial - controller.ID == container.m_sequenceParams.ID returning");
					return;
				}
			}

			// The boss check only gates BeginTutorial; the world-load wait flag below is set even
			// when the tutorial was not begun.
			EverClickerPopupSequenceContainer ecContainer = container as EverClickerPopupSequenceContainer;
			if (this.TutorialBossBattleCheck(ecContainer) )
				BeginTutorial(ecContainer);

			// World Gen Request
			if ( ecContainer.m_loadBeforeNewGameWorld == true )
			{
				Game.instance.WaitForTutorialBeforeLoadWorld = true;
			}
		}
	}

	/// <summary>
	/// Returns quietly when the saved container is no longer registered, for example because
	/// LoadPopupObjects skipped it as completed.
	/// </summary>
	private void RestartTutorial(PersistedTutorialState a_tutorialState)
	{
		EverClickerPopupSequenceContainer container = FindActiveSequence(a_tutorialState.m_triggerEvent, a_tutorialState.m_TutorialID);
		if (container == null)
			return;

		// Create popup controller
		EverClickerUIPopupController controller = new EverClickerUIPopupController(container.m_sequenceParams, container.m_pausesGameplay);
		controller.TriggerEvent = a_tutorialState.m_triggerEvent;
		// Added before the boss check, so it stays in the startable list even when not begun, and
		// TriggerTutorial will then stop at its ID.
		m_startableTutorialPopups.Add(controller);

		// Cleanup tutorial results that unlock shit
		foreach (PopupParams param in container.m_sequenceParams.m_steps)
		{
			foreach (Result result in param.m_Results.m_results)
			{
				ResTutorialUnlockUIObject cleanup = result as ResTutorialUnlockUIObject;
				if (cleanup != null)
					cleanup.m_triggerEffect = false;
			}
		}

		// Now lets call Begin once more to trigger the tutorial visual sequence
		if (this.TutorialBossBattleCheck(container) )
		{
			controller.SetCurrentStep(a_tutorialState.m_CurrentTutorialStep);
			controller.State = PopupSequenceController.SequeunceState.WaitingToStart;
			BeginTutorial(container, controller);
		}
	}

	/// <summary>
	/// Allows the tutorial when there is no container or no fight; blocks it only when the current
	/// fight is a boss fight and the container does not allow boss battles.
	/// </summary>
	private bool TutorialBossBattleCheck(EverClickerPopupSequenceContainer a_container)
	{
		if (a_container == null || CurrentFight == null)
			return true;

		if (CurrentFight.Boss && !a_container.m_allowDuringBossBattles)
			return false;

		return true;
	}

	/// <summary>
	/// Disabled IDs are rejected before anything is instantiated. The start time is stored so
	/// MarkTutorialViewed can compute the duration.
	/// </summary>
	private void BeginTutorial(EverClickerPopupSequenceContainer a_container, PopupSequenceController a_controller = null)
	{
		if (IsDisabled(a_container.m_sequenceParams.ID))
			return;

		GameObject tutorial = MonoBehaviour.Instantiate(a_container.gameObject);
		if (tutorial == null)
			return;

		m_activeTutorialStartTimes[a_container.m_sequenceParams.ID] = PelletixServerTime.Instance.GetServerTime();

		// Initialize popup and add to list
		tutorial.transform.SetParent(Game.instance.uiManager.Canvas.transform, false);
		tutorial.transform.localPosition = Vector3.zero;
		tutorial.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Reopens a tutorial by removing it from the viewed list and registering its container again;
	/// nothing is saved or triggered here. If no container has the ID, the null result makes
	/// AddControllers return.
	/// </summary>
	public void ForceStartTutorialCSR(int a_tutorialID)
	{
		m_viewedTutorialIDs.Remove(a_tutorialID);
		EverClickerPopupSequenceContainer container = GameClient.Instance.ClientConstants.TutorialDataObject.TutorialObjects.Find((EverClickerPopupSequenceContainer popup) => { return popup.m_sequenceParams.ID == a_tutorialID; });
		AddControllers(container);
	}

	/// <summary>
	/// Drops the startable list, the active popup reference and the viewed IDs in memory, then asks
	/// the game state machine to clear persistence.
	/// </summary>
	public void RestartTutorialsCSR()
	{
		m_startableTutorialPopups.Clear();
		if (m_activePopup != null)
			m_activePopup = null;

		m_viewedTutorialIDs.Clear();
		Game.instance.StateMachine.Post(Game.Events.CLEAR_PERSIST, null, true);
	}

	/// <summary>
	/// Saves right away so the tutorial counts as unseen on the next load.
	/// </summary>
	public void ClearTutorialID(int a_id)
	{
		m_viewedTutorialIDs.Remove(a_id);
		WriteToPersistence();
	}

	public void ForceClearTutorialsCSR()
	{
		ClearActiveTutorials();
	}

	public void MarkAllTutorialsSeen(bool a_value)
	{
		m_markAllTutorialsSeen = a_value;
		WriteToPersistence();
	}
	#endregion

	#region Internal Helpers
	/// <summary>
	/// Resets in-memory state only; m_disabledTutorialIds and m_persistedTutorialState are left as
	/// they are.
	/// </summary>
	private void Clear()
	{
		m_activeTutorialMap.Clear();
		IsDataLoaded = false;
		MarkPopupForRemoval = false;
		PurgeList = false;
		m_activePopup = null;
		m_startableTutorialPopups.Clear();
		m_viewedTutorialIDs.Clear();
		m_LockedUIObjectsMap.Clear();
		m_markAllTutorialsSeen = false;
		m_activeTutorialStartTimes.Clear();
	}
	#endregion
}


/// <summary>
/// Records the trigger event so the controller can be saved and matched back to its registered
/// container; m_id copies the params ID at construction.
/// </summary>
public class EverClickerUIPopupController : PopupSequenceController
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	private ClickerTutorialEvents m_triggerEvent;
	public bool m_PausesGameplay;

	public int m_id;

	public EverClickerUIPopupController(PopupSequenceParams a_sequenceParams, bool pausesgameplay) : base(a_sequenceParams)
	{
		m_PausesGameplay = pausesgameplay;
		m_id = a_sequenceParams.ID;
	}

	public ClickerTutorialEvents TriggerEvent
	{
		get { return m_triggerEvent; }
		set { m_triggerEvent = value;  }
	}

	/// <summary>
	/// After the base start, the game is told to pause or not according to the container's flag.
	/// </summary>
	protected override void StartTutorial()
	{
		base.StartTutorial();

		if (Game.instance != null)
		{
			Game.instance.TutorialStarted(m_PausesGameplay);
		}
	}
}

/// <summary>
/// Replaces a named UI control with another object that takes its parent and sibling index, so
/// layout order is kept; the target is then destroyed or deactivated depending on m_destroyTarget.
/// </summary>
public class ResReplaceUIControl : Result
{
	[SerializeField]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	protected string m_targetName;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[SerializeField]
	protected string m_replacementName;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[SerializeField]
	[TemplateIDField(typeof(GameObject), "Replacement Prefab", "Prefab that will be created to impersonate the desired control")]
	protected int m_replacementID;

	[SerializeField]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	protected bool m_destroyTarget = false;

	public override bool RunResult(EventParticipant a_participant)
	{
		GameObject target = m_targetName.FindOrFindClone();
		if (target == null)
			return false;

		RectTransform rectTransform = target.GetComponent<RectTransform>();
		if (rectTransform == null)
			return false;

		// Lets make sure our replacement object isn't already in the scene, first lets check clones and then by name
		GameObject replacement = m_replacementName.FindOrFindClone();
		if (replacement == null)
		{
			Transform childTransform = rectTransform.parent.FindChild(m_replacementName);
			if (childTransform != null)
				replacement = childTransform.gameObject;
		}

		// Create a new version from prefab 
		if (replacement == null)
			replacement = AssetFactory.Instance().InstantiateAsset(m_replacementID);

		// Returns false, leaving the target untouched, when no replacement could be found or
		// created.
		if (replacement == null)
			return false;

		// Copy transform data, preserving order, and then destroy/disable target
		replacement.SetActive(true);
		replacement.transform.SetParent(target.transform.parent, false);
		replacement.transform.SetSiblingIndex(target.transform.GetSiblingIndex());
		if (m_destroyTarget)
			GameObject.Destroy(target);
		else
			target.SetActive(false);

		return true;
	}
}

/// <summary>
/// Opens or closes a named sliding menu according to m_slideOpen; returns false when the object or
/// its SlidingMenu component is missing.
/// </summary>
public class ResTriggerSlideMenu : Result
{
	[SerializeField]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	protected string m_menuName;
	[SerializeField]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	protected bool m_slideOpen;

	public override bool RunResult(EventParticipant a_participant)
	{
		GameObject menu = m_menuName.FindOrFindClone();
		if (menu == null)
			return false;

		SlidingMenu slidingMenu = menu.GetComponent<SlidingMenu>();
		if (slidingMenu == null)
			return false;

		if (m_slideOpen)
		{
			slidingMenu.SlideOpen();
		}
		else
		{
			slidingMenu.SlideClosed();
		}

		return true;
	}
}
