using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
#if UNITY_5 || UNITY_2017_1_OR_NEWER
using Selectable = UnityEngine.UI.Selectable;
#else
using Selectable = UnityEngine.UI.Selectable;
#endif

[RequireComponent(typeof(GridLayoutGroup))]
public class AbilityGridView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private const long RESET_BUTTON_ID = -2;

    [SerializeField]
	protected float m_holdThreshold;
    [SerializeField]
	protected GridLayoutGroup m_gridLayoutGroup;
    [SerializeField]
    protected UnityEngine.UI.Mask m_mask;
    [SerializeField]
	protected ScrollRect m_scrollRect;

	[SerializeField]
	protected GameObject m_dragSpacer;
	[SerializeField]
	protected float m_scrollThreshold;
	[SerializeField]
	protected float m_scrollSpeed;
    [SerializeField]
    protected AbilityButton m_resetButton;

	private List<GameObject> m_placeholders = new List<GameObject>();

	private List<AbilityButton> m_abilityButtons = new List<AbilityButton>();
	private AbilityButton m_dragTarget;
	private RectTransform m_dragTransform;
	private RectTransform m_scrollTransform;
    private bool m_resetState;
    private string m_saveSettingsRunnableID;
	private bool m_isEditing;

    public ScrollRect ScrollableParent
    {
        get { return m_scrollRect; }
    }

	public bool IsEditing {
		get{ return m_isEditing; }
		set{
			if (m_isEditing == value) return;

			m_isEditing = value;

			if (m_isEditing)
				EnterEdit ();
			else
				ExitEdit ();
		}
	}

	public void OnBeginDrag( PointerEventData a_eventData)
	{
		if (!IsEditing && m_scrollRect != null)
		{
			m_scrollRect.OnBeginDrag(a_eventData);
		}
	}

	public void OnDrag(PointerEventData a_eventData)
	{
		if (IsEditing) {
			if (m_dragTransform == null) { // lost drag target while editing
				IsEditing = false;
				return;
			}
			CalculateDragPosition ();
			CalculateGridPosition();
		} else if (m_scrollRect != null) {
			m_scrollRect.OnDrag (a_eventData);
		}
	}

	public void OnEndDrag(PointerEventData a_eventData)
	{
		if (IsEditing) {
			// let update drag loop play out
			IsEditing = false;
		} else if (m_scrollRect != null){
			m_scrollRect.OnEndDrag (a_eventData);
		}
	}

	public void Initialize()
	{
		// Create layout spacers.
		for(int i = 0; i < Game.instance.HeroProgressionData.HeroInstances.Count + 2; ++i)
		{
			GameObject placeholderObject = GameObject.Instantiate(m_dragSpacer);
			m_placeholders.Add(placeholderObject);
			Image placeholderImage = placeholderObject.GetComponent<Image> ();
			if (placeholderImage != null) {
				placeholderImage.enabled = false;
			}
			placeholderObject.transform.SetParent(transform, false);
			placeholderObject.transform.SetAsFirstSibling();
		}
        
        if(m_dragSpacer != null)
          m_dragSpacer.transform.SetSiblingIndex(PersistedSingleton<UserSettings>.Instance().GetFreeHeroAbilityIndex());

        UIUtils.SetActive(m_resetButton, false);
	}
    
    public void AddResetButton()
    {
        if (m_resetButton != null)
        {
            UIUtils.SetActive(m_resetButton, true);
            AddGridButton(m_resetButton);
        }
    }
    
	public void Update()
	{
		if (m_isEditing) {
			CalculateScrollPosition ();
		}
	}

	public void AddGridButton(AbilityButton a_button)
	{
		PointerHold holdHandler = a_button.gameObject.GetOrAddComponent<PointerHold>();

		holdHandler.HoldThreshold = m_holdThreshold;
		holdHandler.OnHoldEvent.AddListener(() => { PointerHoldHandler(a_button); });
		holdHandler.OnPointerUpEvent.AddListener((PointerEventData eventData) => {PointerUpHandler(eventData); });

		m_abilityButtons.Add (a_button);
		a_button.transform.SetParent (transform, false);
		bool newUserSettingsSave = false;

		int index = PersistedSingleton<UserSettings>.Instance ().GetHeroAbilityIndex (GetButtonID(a_button));
        Platform.Logging.Logger.LogStatus("AGV", "<color=orange>Index: " + index + " for power: " + GetButtonID(a_button) + "</color>");
        
		if (index == -1) {

            if (a_button == m_resetButton) {
                index = 0;
                PersistedSingleton<UserSettings>.Instance().SetHeroAbilityIndex(index, GetButtonID(a_button));

			} else if (a_button.Pet != null) {
				// Special-case pets since OverridePowerAssignment list is persisted per level up and can include pet ids
				index = (m_resetButton.transform.GetSiblingIndex () != 0) ? 0 : 1;            
				PersistedSingleton<UserSettings>.Instance().InsertHeroAbilityIndex (index, GetButtonID(a_button));

			} else {
				// Shrink grid to existing uses of HeroAbility index,
				// Also makes for a more intuitive drag animation
				index = PersistedSingleton<UserSettings>.Instance ().GetFreeHeroAbilityIndex ();
				PersistedSingleton<UserSettings>.Instance ().SetHeroAbilityIndex (index, GetButtonID (a_button));
			}

			newUserSettingsSave = true;
        }

		Transform possiblePlaceholder = m_dragSpacer.transform.parent.GetChild (index);
		if(possiblePlaceholder != null && possiblePlaceholder.GetComponent<AbilityButton> () == null) {
			possiblePlaceholder.SetAsLastSibling (); // put placeholders after all active buttons
		}
			
		a_button.transform.SetSiblingIndex (index);

		// set the drag spacer to the end of the list
		if (m_dragSpacer != null) {
			m_dragSpacer.transform.SetAsLastSibling();
		}

		if (newUserSettingsSave) {
			// Stop previous executions
			if (m_saveSettingsRunnableID != null) {
				Runnable.Cancel (m_saveSettingsRunnableID);
			}
			m_saveSettingsRunnableID = GameUtils.AddTimer (SaveButtonOrder, "SaveButtonOrder", 1f, autoReset:false, unscaledTime:true);
		}
    }

    public void ClearItems()
    {
		foreach (var button in m_abilityButtons)
		{
			if (button != m_resetButton && button != null ) {
				GameObject.Destroy(button.gameObject);
			}
		}
        m_abilityButtons.Clear();
        
        ClearPlaceholders();
    }

    private void ClearPlaceholders()
    {
        foreach (var holder in m_placeholders)
        {
			if (holder == null)
			{
				continue;
			}

            holder.transform.SetAsLastSibling(); // to prevent jitter, leave this as the last on add, to allow for fewer transforms
            GameObject.Destroy(holder);
        }

        m_placeholders.Clear();
    }

	private void EnterEdit()
	{
        if (m_mask)
        {
            m_mask.showMaskGraphic = true;
        }

		foreach (var btn in m_abilityButtons) {
			if (btn == m_dragTarget) continue;
			btn.SetEditMode(true);
		}

		Selectable selectable = m_dragTransform.GetComponent<UnityEngine.UI.Button>();
		if (selectable != null) {
			selectable.interactable = false;
		}
		
		if (m_dragSpacer == null) {
			m_dragSpacer = new GameObject ("DragSpacer");
			m_dragSpacer.transform.SetParent(m_dragTransform.parent, false);		
		}

		var layoutElement = m_dragTransform.GetComponent<LayoutElement> ();
		if (layoutElement != null) {
			var spacerLayoutElement = m_dragSpacer.GetOrAddComponent<LayoutElement> ();
			spacerLayoutElement.preferredHeight = layoutElement.preferredHeight;
			spacerLayoutElement.preferredWidth = layoutElement.preferredWidth;
			layoutElement.ignoreLayout = true;
		}

		m_dragSpacer.SetActive(true);
 		m_dragSpacer.transform.SetSiblingIndex(m_dragTransform.GetSiblingIndex ());
		m_dragTransform.SetAsLastSibling ();
	}

	private void ExitEdit()
	{
        if (m_mask)
        {
            m_mask.showMaskGraphic = false;
        }

		foreach (var btn in m_abilityButtons)
		{
			btn.SetEditMode(false);
		}

		if (m_dragTransform != null)
		{
			LayoutElement layoutElement = m_dragTransform.GetComponent<LayoutElement>();
			if (layoutElement != null)
				layoutElement.ignoreLayout = false;
			if (m_dragSpacer != null)
			{
				m_dragTransform.SetSiblingIndex(m_dragSpacer.transform.GetSiblingIndex());
				m_dragSpacer.SetActive(false);
				m_dragSpacer.transform.SetAsLastSibling();
			}
		}
		
		PersistedSingleton<UserSettings>.Instance().ClearIndices();

        ClearPlaceholders(); // Clear these so they don't overwrite new persisted indices
		if (m_dragSpacer != null) {
			m_dragSpacer.transform.SetAsLastSibling();
		}

        // Prepare a new set of persisted indices to match the current layout
        foreach (var btn in m_abilityButtons)
        {
			PersistedSingleton<UserSettings>.Instance().SetHeroAbilityIndex(btn.transform.GetSiblingIndex(), GetButtonID(btn));
        }
		if (m_saveSettingsRunnableID != null) {  // Stop any in-progress runnables
			Runnable.Cancel (m_saveSettingsRunnableID);
		}
		m_saveSettingsRunnableID = GameUtils.AddTimer (SaveButtonOrder, "SaveButtonOrder", autoReset:false, unscaledTime:true);

		GameUtils.AddRunnable (ResetInteractableDelay (), "ResetInteractableDelay", waitForFrames:true); // make sure the button has time to become non-interactable (the ScrollRect needs to recognize the End Drag first)
	}

	private IEnumerator ResetInteractableDelay()
	{
		yield return null;

		Selectable targetSelectable = m_dragTransform != null ? m_dragTransform.GetComponent<UnityEngine.UI.Button>() : null;
		if (targetSelectable != null) {
			targetSelectable.interactable = true;
		}
		m_dragTarget = null;
		m_dragTransform = null;

		if (targetSelectable != null && m_resetButton != null && targetSelectable.gameObject == m_resetButton.gameObject)
		{
			SetResetButtonState(m_resetState);
		}
	}
    
	private void CalculateDragPosition()
	{
		Vector3 inputPos = Game.instance.UICamera.ScreenToWorldPoint(Input.mousePosition);
		m_dragTransform.position = new Vector2(inputPos.x, inputPos.y); // Note: No Z to cast to Vector2
    }

	private void CalculateGridPosition()
	{
		if (m_dragTransform == null)
		{
			return;
		}

		if (m_gridLayoutGroup == null)
		{
			return;
		}

        RectTransform firstChild = null;
        for (int i = 0; i < m_gridLayoutGroup.transform.childCount; ++i)
        {
            firstChild = m_gridLayoutGroup.transform.GetChild(i) as RectTransform;
            if (firstChild.gameObject.activeInHierarchy)
                break;
        }

        if (firstChild == null)
            return;

		Vector2 offset = m_dragTransform.anchoredPosition - firstChild.anchoredPosition;
        
        int rowIndex = 0;
		if(offset.y < 0f)
		{
			rowIndex = Mathf.Clamp(Mathf.Abs(Mathf.RoundToInt(offset.y / (m_gridLayoutGroup.cellSize.y + m_gridLayoutGroup.spacing.y))), 0, m_gridLayoutGroup.transform.childCount);
		}

		int columnIndex = 0;
		if(offset.x >= 0 || rowIndex != 0)
		{
			columnIndex = Mathf.Clamp(Mathf.Abs(Mathf.RoundToInt(offset.x / (m_gridLayoutGroup.cellSize.x + m_gridLayoutGroup.spacing.x))), 0, m_gridLayoutGroup.constraintCount);
		}


		int placeholderIndex = rowIndex * m_gridLayoutGroup.constraintCount + columnIndex;

		if(m_placeholders.Count == 0)
		{
			m_dragSpacer.transform.SetSiblingIndex(placeholderIndex);
			return;
		}

		// insert placeholders exactly where they need to be, not before/after.
		// This is necessary to keep the placeholders interacting with the drag spacer from weirdly jumping
		int iterIndex = 0;
		for (; placeholderIndex > 0 && iterIndex < m_gridLayoutGroup.transform.childCount - 1; iterIndex++) { // minus one because of last item being Interstitial
			Transform button = m_dragSpacer.transform.parent.GetChild (iterIndex);

			if (button.GetComponent<AbilityButton>() != null) {
				placeholderIndex--;
			} 
		}

		// bypass any placeholders
		Transform child = m_dragSpacer.transform.parent.GetChild (iterIndex);		
		if (child.gameObject == m_dragSpacer)			
			return;

		if (child.GetComponent<AbilityButton>() == null) {
			child.SetSiblingIndex (m_dragSpacer.transform.GetSiblingIndex ());
		} 

		m_dragSpacer.transform.SetSiblingIndex(iterIndex);

		iterIndex++;

		for (; child.GetComponent<AbilityButton>() == null && iterIndex < m_gridLayoutGroup.transform.childCount; iterIndex++) {
			child = m_dragSpacer.transform.parent.GetChild (iterIndex);

			if (child.gameObject == m_dragSpacer)
				continue;

			child.transform.SetSiblingIndex (m_dragSpacer.transform.GetSiblingIndex());
		}
	}

	private void CalculateScrollPosition()
	{
		if (m_scrollTransform == null) 
		{
			m_scrollTransform = m_scrollRect.GetComponent<RectTransform>();
		}

		Vector2 pointerLocalPosition;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_scrollTransform, Input.mousePosition, Game.instance.UICamera, out pointerLocalPosition);

		float scrollThreshold = m_scrollTransform.rect.height * m_scrollTransform.pivot.y;
		if (pointerLocalPosition.y > scrollThreshold - m_scrollThreshold) 
		{
			m_scrollRect.verticalNormalizedPosition += m_scrollSpeed;
			CalculateDragPosition();////for some reason the mouse position remap messes up the drag spacer and the currently dragged object
			CalculateGridPosition();

		}
		else if (Mathf.Abs(pointerLocalPosition.y) > scrollThreshold - m_scrollThreshold) 
		{
			m_scrollRect.verticalNormalizedPosition -= m_scrollSpeed;
			CalculateDragPosition();////for some reason the mouse position remap messes up the drag spacer and the currently dragged object
			CalculateGridPosition();
		}
	}

	void SaveButtonOrder()
	{
		Singleton<PersistenceManager>.Instance().SaveObject<UserSettings>(PersistedSingleton<UserSettings>.Instance());
		m_saveSettingsRunnableID = null;

	}
    

    void PointerHoldHandler( AbilityButton a_button)
    {
        if (IsEditing || a_button == null)
            return;

        m_dragTarget = a_button;
        m_dragTransform = m_dragTarget.GetComponent<RectTransform>();
		// Could cache preferred height/width values.
		// Drag will change layout group element sizing

		IsEditing = true;
    }

    void PointerUpHandler(PointerEventData a_pointerData)
    {
        if (!a_pointerData.dragging)
		{
			IsEditing = false;
		}
    }

    public void SetResetButtonState(bool a_interactable)
    {
		if (m_resetButton != null && m_resetButton.Button != null) {
			m_resetButton.Button.interactable = a_interactable;
		}

        m_resetState = a_interactable;
    }

    long GetButtonID(AbilityButton a_button)
    {
        long id = a_button.Index;
        if (id > -1)
            return id;
        else
            return RESET_BUTTON_ID;
    }
}
