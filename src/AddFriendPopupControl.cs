/*
 * Runs the add-friend popup: the player types a handle, the handle is looked up through the social
 * layer, and the result either shows a localised refusal message or sends a friend request and
 * closes the popup. Create reuses or instantiates a single instance, parents it and shows it.
 * Button listeners follow the enabled state, while the back-button handler lives from Start to
 * OnDestroy. Destroying the object clears the singleton, so the next Create builds a new one.
 */
using UnityEngine;

using Platform.Utility;
using Platform.Login.AuthV1;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class AddFriendPopupControl : MonoBehaviour{

	private const int ADD_FRIEND_TID = 461342330;

	//Messages for failures in adding a friend.
	[SerializeField]
	protected Button m_exitButton = null;
	[SerializeField]
	protected Button m_addFriend = null;
	[SerializeField]
	protected InputField m_input = null;
	[SerializeField, Tooltip("Message displayed when attempting to add someone who is already a friend.")]
	protected LocalizationText m_alreadyFriend = null;
	[SerializeField, Tooltip("Message displayed when attempting to add someone who is already a pending friend.")]
	protected LocalizationText m_alreadyPending = null;
	[SerializeField, Tooltip("Message displayed when attempting to add someone who is blocked.")]
	protected LocalizationText m_blocked = null;
	[Tooltip("Message displayed when searching for a user that does not exist.")]
	[SerializeField]
	protected LocalizationText m_nonexistentUser = null;
	[SerializeField, Tooltip("Message displayed when attempting to add the local player as a friend.")]
	protected LocalizationText m_self = null;
	
	//singleton stuff.
	protected static AddFriendPopupControl m_instance = null;
	
	//the string represention of the playerhandle in the input field.
	protected string PlayerHandleSearch{ get{ return m_input != null ? m_input.text : null; } }
	
	/// <summary>
	/// Create the add friend popup
	/// </summary>
	public static void Create(Transform parent){
		if (m_instance == null){
			m_instance = AssetFactory.Instance().InstantiateComponent<AddFriendPopupControl>(ADD_FRIEND_TID);
		}
		EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), parent, -1, true);
		m_instance.Show();
	}

	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event){
		if(a_participant.GetDataByType<BackButtonEventData>() != null){
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}
		OnClickExit();
	}

	void Start(){
		if(MonoSingleton<GameClient>.HasInstance){
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
	
	void OnEnable () {
		// Listeners are added on enable and removed on disable, so Hide and Show cycles never
		// register a handler twice.
		m_addFriend.onClick.AddListener(OnClickAddFriend);
		m_exitButton.onClick.AddListener(OnClickExit);
	}

	void OnDisable () {
		m_addFriend.onClick.RemoveListener(OnClickAddFriend);
		m_exitButton.onClick.RemoveListener(OnClickExit);
	}
	
	void OnDestroy(){
		if (m_instance != null){
			m_instance = null;
		}
		if(MonoSingleton<GameClient>.HasInstance){
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
	
	protected void OnClickAddFriend(){
		// Empty input skips the lookup, so no not-found message appears.
		if(string.IsNullOrEmpty(PlayerHandleSearch)){
			return;
		}
		(Social.Active as KIWrapSocial).LoadUsersByHandleName(new string[] { PlayerHandleSearch }, UserLoadedHandler);
	}
	
	protected void OnClickExit(){
		Destroy(gameObject);
	}
	
	public void Show(){
		gameObject.SetActive(true);
	}
	public void Hide(){
		gameObject.SetActive(false);
	}
	
	private void UserLoadedHandler(IUserProfile[] a_users){
		L10N.MadlibBlock block = new L10N.MadlibBlock();
		// NAME is read from the input when the lookup returns, and it fills every message below.
		block.AddArg("NAME", PlayerHandleSearch);
		if(a_users.IsNullOrEmpty()){
			GenericPopupControl.DisplayWindow(null, m_nonexistentUser.GetStringWithFormat(block), GenericPopupControl.ButtonType.OK);
			return;
		}
		Platform.Login.LocalPlayerHandle handle = (Social.localUser as KIWrapLocalUser).playerHandle;
		// Without a valid local handle, nothing is shown and the popup stays open.
		if(handle == null || !handle.isValidHandle){
			return;
		}
		// Only the first returned user is considered.
		KIWrapUser user = a_users[0] as KIWrapUser;
		// Checks run in the order self, pending, friend, blocked, so a user who matches several
		// gets only the first message. A request is sent only when a user passes all four checks.
		if(user is KIWrapLocalUser){ // Target is local user.
			GenericPopupControl.DisplayWindow(null, m_self.GetStringWithFormat(block), GenericPopupControl.ButtonType.OK);
		}else if(handle.HasPendingFriend(user)){ //Target is pending friends.
			GenericPopupControl.DisplayWindow(null, m_alreadyPending.GetStringWithFormat(block), GenericPopupControl.ButtonType.OK);
		}
		else if(handle.HasFriend(user)){ //Target is already a friend.
			GenericPopupControl.DisplayWindow(null, m_alreadyFriend.GetStringWithFormat(block), GenericPopupControl.ButtonType.OK);
		}
		else if(handle.HasBlockedUser(user)){ //Target is a blocked user.
			GenericPopupControl.DisplayWindow(null, m_blocked.GetStringWithFormat(block), GenericPopupControl.ButtonType.OK);
		}
		else{ // Friend exists and we can add the user.
			MonoSingleton<FriendManager>.Instance.SendFriendRequest(user);
			// The popup closes only after a request is sent; refusal messages leave it open for
			// another try.
			OnClickExit();
		}
	}
}
