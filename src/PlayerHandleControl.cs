/*
 * Shows a screen where the local user picks or edits a player handle name and an avatar, then
 * submits both to the server. DisplayPlayerHandle builds the prefab, parents it under the UI
 * canvas and calls Init, which fills the name field, switches between setup and update panels and
 * starts PopulateAvatarList. That coroutine waits for the avatar catalogue and the account image,
 * picks an initial selection and spawns one PlayerHandleIconView per entry; switching an icon on
 * goes through OnAvatarSelected into WaitForSelectedIcon to update the preview. Accepting pings
 * the server, then calls LocalPlayerHandle.SetPlayerHandle, and OnPlayerHandleSet either fires
 * OnPlayerHandleVerified and closes or shows an error popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platform;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Logging;
using Platform.Utility;
using P = Platform.Login.PlayerHandle;
using E = Platform.Login.AuthenProvider;

public class PlayerHandleControl : UnityEngine.MonoBehaviour
{
	#region Constants

	/// <summary>
	/// Tag passed to every Logger call in this class.
	/// </summary>
	private const string SUBSYSTEM			= "PlayerHandleControl";
	/// <summary>
	/// Template ID handed to AssetFactory in DisplayPlayerHandle to build this screen.
	/// </summary>
	private const int PLAYER_HANDLE_TID		= 1043309715;

	#endregion
	#region Unity Properties

	/// <summary>
	/// Template ID of the avatar icon prefab, loaded once by CacheIconPrefab and cloned for each
	/// entry in AddAvatarEntry.
	/// </summary>
	[UnityEngine.Header( "Avatars" )]
	[UnityEngine.Tooltip( "Prefab to use for each avatar icon." )]
	[UnityEngine.SerializeField]
	[TemplateIDField( typeof( UnityEngine.GameObject ), "Icon Prefab", "Icon Prefab" ) ]
	private int	m_iconPrefabID	= 0;

	/// <summary>
	/// Shown by OnPlayerHandleSet for the PlayerHandleInvalid and RequiresNonSpecialCharacter
	/// results.
	/// </summary>
	[UnityEngine.Header("Notification Messages")]
	[UnityEngine.Tooltip("Notification displayed when the requested player handle is invalid.")]
	[UnityEngine.SerializeField]
	private LocalizationText		m_messagePlayerHandleInvalid	= new LocalizationText();
	/// <summary>
	/// Shown by OnPlayerHandleSet for the PlayerHandleTaken result.
	/// </summary>
	[UnityEngine.Tooltip("Notification displayed when the requested player handle is taken.")]
	[UnityEngine.SerializeField]
	private LocalizationText		m_messagePlayerHandleTaken		= new LocalizationText();

	/// <summary>
	/// UpdateConfirmButton makes this clickable only while the name field holds text.
	/// </summary>
	[UnityEngine.Header("UI Elements")]
	[UnityEngine.Tooltip("Button to confirm selection and set requested player handle.")]
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button	m_confirmButton				= null;
	[UnityEngine.Tooltip("Input field containing player handle.")]
	[UnityEngine.SerializeField]
	private UnityEngine.UI.InputField	m_nameEntry				= null;
	/// <summary>
	/// Preview of the chosen avatar; WaitForSelectedIcon hides it until the chosen icon's texture
	/// has loaded, then copies that texture in.
	/// </summary>
	[UnityEngine.Tooltip("Image containing the currently selected avatar.")]
	[UnityEngine.SerializeField]
	private UnityEngine.UI.RawImage m_selectedAvatarImage		= null;
	/// <summary>
	/// This frame image and the anchor below are shown over the preview only when the selected key
	/// is a premium avatar.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image m_selectedAvatarPremiumFrameImage = null;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject m_selectedAvatarPremiumFrameAnchor = null;
	/// <summary>
	/// UpdatePlayerHalo shows or hides this from the local user's friend data.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject m_haloAnchor = null;
	/// <summary>
	/// Its content transform parents every spawned icon; if unset, PopulateAvatarList exits without
	/// building the list.
	/// </summary>
	[UnityEngine.Tooltip("Scroll rect containing the avatar icons.")]
	[UnityEngine.SerializeField]
	private UnityEngine.UI.ScrollRect m_entryList				= null;
	/// <summary>
	/// Assigned to every icon toggle, so switching one avatar on switches the previous one off.
	/// </summary>
	[UnityEngine.Tooltip("The toggle group where avatar images will be added.")]
	[UnityEngine.SerializeField]
	private UnityEngine.UI.ToggleGroup m_group					= null;
	/// <summary>
	/// Init activates this panel when the user has no valid handle and the update panel otherwise,
	/// so only one of the two shows.
	/// </summary>
	[UnityEngine.Tooltip("UI Elements to be turned on if we are creating the PlayerHandle for the first time")]
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject	m_parentSetup				= null;
	[UnityEngine.Tooltip("UI Elements to be turned on if we are updating the PlayerHandle")]
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject	m_parentUpdate				= null;
	/// <summary>
	/// Init binds its NAME argument to the existing handle's user name, in update mode only.
	/// </summary>
	[LocalizedTextArgument("NAME", true, true)]
	[UnityEngine.Tooltip("Text which will display the user's name")]
	[UnityEngine.SerializeField]
	private LocalizedText m_updateWelcomeText					= null;

	/// <summary>
	/// Init shows this only in setup mode, and only when there is no Game or the game is not in its
	/// RELOAD_GAME state.
	/// </summary>
	[UnityEngine.Tooltip("Facebook login button.")]
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button	m_facebookLoginButton		= null;

	#endregion
	#region Public Properties

	/// <summary>
	/// Invoked by OnPlayerHandleSet after a successful save; Close clears it.
	/// </summary>
	public System.Action	OnPlayerHandleVerified
	{
		get; set;
	}

	#endregion

	#region Protected Properties

	/// <summary>
	/// Icon whose toggle was last switched on; set only through OnAvatarSelected.
	/// </summary>
	protected PlayerHandleIconView	Avatar
	{
		get { return m_selectedAvatar; }
		set { m_selectedAvatar = value; }
	}

	/// <summary>
	/// Key submitted with the handle, or null while nothing is selected.
	/// </summary>
	protected string				AvatarKey
	{
		get
		{
			return ( ( Avatar != null ) ? Avatar.Key : null );
		}
	}

	/// <summary>
	/// Reads and writes the name input; the setter turns null into an empty string, and with no
	/// input field the getter returns null and the setter does nothing.
	/// </summary>
	protected string NickName
	{
		get { return ( ( m_nameEntry != null ) ? m_nameEntry.text : null ); }
		set { if ( m_nameEntry != null ) {  m_nameEntry.text = value ?? string.Empty; } }
	}

	#endregion

	#region Public Interface

	/// <summary>
	/// Returns null if the prefab cannot be instantiated; otherwise the returned screen is already
	/// parented, centred and initialised.
	/// </summary>
	public static PlayerHandleControl DisplayPlayerHandle()
	{
		PlayerHandleControl		control		= AssetFactory.Instance().InstantiateComponent<PlayerHandleControl>( PLAYER_HANDLE_TID );
		if ( control == null )
		{
			Logger.LogError( SUBSYSTEM, "DisplayPlayerHandle - Unable to create object using AssetPath - " + PLAYER_HANDLE_TID );
			return null;
		}

		UnityEngine.RectTransform controlRect = control.GetComponent<UnityEngine.RectTransform>();

        // Prefer the UI manager's canvas; without a Game or UI manager, fall back to the first
        // Canvas found in the scene.
        UnityEngine.Transform parentCanvas;
        if (Game.instance != null
        && Game.instance.uiManager != null)
        {
            parentCanvas = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            // Unity2017: We shouldn't invent hierarachies. In this case, we just want  the
            // prefab to be child of the main UI Canvas. Just search for the Canvas
            // in the current scene instead of inventing complex path just to find it.
            parentCanvas = UnityEngine.GameObject.FindObjectOfType<UnityEngine.Canvas>().transform;
        }
		EverUIUtils.SetParent( controlRect, parentCanvas );

		// Reset after parenting so the screen sits at the canvas origin.
		control.transform.localPosition = new UnityEngine.Vector3( 0.0f, 0.0f, 0.0f );
		
		control.Init();
		return control;
	}

	#endregion
	#region Private Interface

	/// <summary>
	/// Loads the icon prefab on the first entry added and reuses it for later entries.
	/// </summary>
	private void CacheIconPrefab()
	{
		if ( m_iconPrefabCache == null )
		{
			m_iconPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<UnityEngine.GameObject>( m_iconPrefabID );
		}
	}

	/// <summary>
	/// Subscribes to friend data changes, which Close removes again, then sets up the panels from
	/// whether the local user has a valid handle. Returns before anything else, including avatar
	/// population, when the active local user is not a KIWrapLocalUser.
	/// </summary>
	protected void Init()
	{
		FriendManager.OnFriendDataUpdated += OnFriendDataUpdated;

		KIWrapLocalUser	user	= UnityEngine.Social.Active.localUser as KIWrapLocalUser;
		if ( user == null )
		{
			Logger.LogError( SUBSYSTEM, "LocalUser is not a KIWrapLocalUser" );
			return;
		}

		if ( m_nameEntry != null )
		{
			// A missing or invalid handle leaves the field empty so a new name must be typed.
			if ( ( user.playerHandle == null ) || ( !user.playerHandle.isValidHandle ) )
			{
				NickName = string.Empty;
			}
			else
			{
				NickName = user.playerHandle.userName;
			}
		}

		// Setup mode means no handle yet or one that is not valid.
		bool	pendingSetup = ( ( user.playerHandle == null ) || ( user.playerHandle.isValidHandle == false ) );
		if ( m_parentSetup  != null )
		{
			m_parentSetup.SetActive( pendingSetup );
		}
		if ( m_parentUpdate != null )
		{
			m_parentUpdate.SetActive( !pendingSetup );
		}
		if ( !pendingSetup && m_updateWelcomeText != null )
		{
			// Clear before binding NAME so only the current user name is bound.
			m_updateWelcomeText.m_madLibs.Clear();
			m_updateWelcomeText.m_madLibs.AddArg<string>( "NAME", user.playerHandle.userName );
			m_updateWelcomeText.RefreshText();
		}
		bool isLoginPopupVisible = Game.instance == null || !Game.instance.StateMachine.IsInState(Game.Keys.RELOAD_GAME);
		if (m_facebookLoginButton != null)
		{
			m_facebookLoginButton.gameObject.SetActive(pendingSetup && isLoginPopupVisible);
		}
		// Bring the confirm button and halo in line with the state just set.
		UpdateConfirmButton();
		UpdatePlayerHalo();

		// The friends refresh starts only while the object is active in the hierarchy.
		if (this.gameObject.activeInHierarchy)
		{
			StartCoroutine(UpdateFriends());
		}

		StartCoroutine( PopulateAvatarList( ) );
	}

	/// <summary>
	/// Unsubscribes from friend updates, drops the verified callback and destroys the screen.
	/// </summary>
	public void Close()
	{
		FriendManager.OnFriendDataUpdated -= OnFriendDataUpdated;

		OnPlayerHandleVerified = null;
		UnityEngine.Object.Destroy( gameObject );
	}

	/// <summary>
	/// Waits one frame before asking FriendManager to refresh; any resulting OnFriendDataUpdated
	/// event redraws the halo.
	/// </summary>
	private System.Collections.IEnumerator UpdateFriends()
	{
		yield return null;

		// Update the friends list after the current frame.
		MonoSingleton<FriendManager>.Instance.UpdateFriends();
	}

	/// <summary>
	/// Clones the icon prefab, binds it to a_key and a_url, parents it into the scroll content and
	/// wires its toggle to OnAvatarSelected. Returns without adding anything if cloning fails or
	/// the clone lacks a PlayerHandleIconView; a_enabled false leaves the icon visible but not
	/// clickable.
	/// </summary>
	protected void AddAvatarEntry( string a_key, string a_url, bool a_selected, bool a_enabled )
	{
		CacheIconPrefab();

		UnityEngine.GameObject					newIcon		= UnityEngine.Object.Instantiate( m_iconPrefabCache );
		if ( newIcon == null )
		{
			return;
		}

		PlayerHandleIconView avatar = newIcon.GetComponent<PlayerHandleIconView>();
		if ( avatar == null )
		{
			return;
		}
		avatar.SetAvatarInfo( a_key, a_url );

		// Parent the new icon into the scroll rect and set it
		// up to report its selection state to the control.
		avatar.transform.SetParent( m_entryList.content, false );
		// The lambda captures this icon so OnAvatarSelected knows which entry was switched on.
		avatar.Toggle.onValueChanged.AddListener( ( bool a_on ) => { OnAvatarSelected( a_on, avatar ); } );
		avatar.Toggle.group = m_group;
		// Setting isOn after the listener and group are attached fires OnAvatarSelected, so a
		// preselected entry also drives the preview.
		if ( a_selected )
		{
			avatar.Toggle.isOn = true;
		}
        avatar.Toggle.interactable = a_enabled;
	}

	/// <summary>
	/// Only the empty test applies here, so a name of spaces still enables the button.
	/// </summary>
	protected void UpdateConfirmButton()
	{
		if ( m_confirmButton != null )
		{
			m_confirmButton.interactable = !string.IsNullOrEmpty( NickName );
		}
	}

	/// <summary>
	/// Starts two async loads, waits for both, chooses the avatar to select, then adds the account
	/// image entry followed by the allowed catalogue avatars, one catalogue entry per frame.
	/// </summary>
	private System.Collections.IEnumerator PopulateAvatarList()
	{
		// Just exit if we don't have a scroll rect to put the avatar list into.
		if ( m_entryList == null )
		{
			yield break;
		}

		// Populate the avatar list.
		bool	avatarLoadComplete = false;

		ReadOnlyDictionary<string, string>	avatars = null;
		// The callback may come on a later frame; its flag is polled in the wait loop below.
		P.GetAvatarImages	(	false,
								( ReadOnlyDictionary<string, string> a_avatars ) =>
								{
									avatars = a_avatars;
									avatarLoadComplete = true;
								} );

		bool accountImageAvailable		= false;
		bool imageLoadComplete			= false;

		KIWrapLocalUser		user		= UnityEngine.Social.localUser as KIWrapLocalUser;
		KIWrapSocial				social		= UnityEngine.Social.Active as KIWrapSocial;
		// Load the account image for the active social provider; success decides whether it is
		// offered as an avatar.
		PlayerHandle.AvatarImageLoadParams	loadParams	= new PlayerHandle.AvatarImageLoadParams( social.ProviderID );
		user.LoadImage( loadParams,	( bool a_success ) =>
									{
										imageLoadComplete = true;
										accountImageAvailable = a_success;
									} );

		// Yield a frame at a time until both callbacks have run.
		while ( !avatarLoadComplete || !imageLoadComplete )
		{
			yield return null;
		}

		// Determine if we are Authenticated
		string	selection		= null;
		// The provider's description doubles as the avatar key of the account image entry.
		string	authenticator	= social.ProviderID.GetDescription();
		if ( user.playerHandle != null )
		{
			// An active E.AP_FACEBOOK avatar with a live E.AP_FACEBOOK login selects the account
			// image; otherwise the handle's stored avatar key is used.
			if ( user.playerHandle.GetAvatarStatus( E.AP_FACEBOOK ) == P.AvatarStatus.Active && LoginClient.Instance().IsLoggedIn(E.AP_FACEBOOK))
			{
				selection	= authenticator;

				// Check the account image is still available. If it isn't and control reached this stage then the game
				// display is corrupt but mostly harmless. The code will simply show the players handle as selected but
				// not show it in the list.
				if ( !accountImageAvailable )
				{
					Logger.LogError( SUBSYSTEM, "Attempting to select player's Facebook avatar but the image is not available" );
				}
			}
			else
			{
				selection	= user.playerHandle.FindAvatarKey();
			}
		}

		if ( selection == null )
		{
			// No current selection. If we logged in with an account which provides an account image then select that,
			// otherwise assign a random avatar.
			if ( accountImageAvailable )
			{
				selection	= authenticator;
			}
			else if ( avatars.Count > 0 )
			{
                // Draw random keys until one is free or an unlocked premium; with keys a (locked
                // premium) and b (free), drawing a repeats and drawing b ends the loop.
                string avatarKey = null;
                bool isPremiumAvatar = false;
                bool isUnlocked = false;
                bool allowAvatar = false;
                do
                {
				    // ToArray copies the pairs so a random index can pick one.
				    avatarKey = avatars.ToArray()[ UnityEngine.Random.Range( 0, avatars.Count ) ].Key;
				    isPremiumAvatar = MonoSingleton<PremiumAvatarManager>.Instance.IsKeyPremiumAvatar(avatarKey);
				    isUnlocked = MonoSingleton<PremiumAvatarManager>.Instance.IsPremiumAvatarUnlocked(avatarKey);
				    if ( !isPremiumAvatar || isUnlocked )
				    {
                        allowAvatar = true;
				    }
                }
                while ( !allowAvatar );

				selection	= avatarKey;
			}

		}

		Logger.LogStatus( SUBSYSTEM, string.Format( "PopulateAvatarList:  Selection='{0}' AccountImageAvailable='{1}' AvatarsAvailable='{2}' PlayerHandleExists='{3}'", selection, accountImageAvailable, avatars.Count(), user.playerHandle != null ) );

		// The account image entry is added ahead of the catalogue avatars.
		if ( accountImageAvailable )
		{
			string		url		= null;
			// A URL is passed only for the E.AP_FACEBOOK provider with an existing handle; a null
			// URL makes the icon load the local user's image itself.
			if ( user.playerHandle != null && authenticator == E.AP_FACEBOOK.GetDescription() )
			{
				url = user.playerHandle.GetAvatarURL( E.AP_FACEBOOK );
			}
			// A banned E.AP_FACEBOOK avatar is still listed but its toggle is not interactable.
			bool		banned	= user.playerHandle != null && user.playerHandle.GetAvatarStatus( E.AP_FACEBOOK ) == P.AvatarStatus.Banned;
			AddAvatarEntry( authenticator, url, authenticator == selection, !banned );
		}

		foreach ( KeyValuePair< string, string > avatar in avatars )
		{
            // Locked premium avatars are left out, but the yield below still runs for them.
            bool isPremiumAvatar = MonoSingleton<PremiumAvatarManager>.Instance.IsKeyPremiumAvatar(avatar.Key);
            bool isUnlocked = MonoSingleton<PremiumAvatarManager>.Instance.IsPremiumAvatarUnlocked(avatar.Key);

            if (!isPremiumAvatar || isUnlocked)
            {
			    AddAvatarEntry( avatar.Key, avatar.Value, avatar.Key == selection, true );
            }
			yield return null;
		}
	}

	/// <summary>
	/// Hides the preview and premium frame, waits until the selected icon's image has loaded, then
	/// shows the preview with that texture.
	/// </summary>
	private System.Collections.IEnumerator WaitForSelectedIcon()
	{
		m_selectedAvatarImage.gameObject.SetActive( false );
		UIUtils.SetActive( m_selectedAvatarPremiumFrameAnchor, false);
		if ( m_selectedAvatarImage == null )
		{
			yield break;
		}
		if ( Avatar == null )
		{
			yield break;
		}

		while ( !Avatar.IsImageLoaded )
		{
			yield return null;
		}


		// Premium keys get their frame sprite from the client constants before the anchor is
		// shown.
		bool isPremium = MonoSingleton<PremiumAvatarManager>.Instance.IsKeyPremiumAvatar(Avatar.Key);
		if ( isPremium )
		{
			UnityEngine.Sprite frame = MonoSingleton<GameClient>.Instance.ClientConstants.PremiumAvatarFrameData.GetIconFrame( Avatar.Key );
			if ( frame != null && m_selectedAvatarPremiumFrameImage != null )
			{
				m_selectedAvatarPremiumFrameImage.sprite = frame;
			}
		}
		UIUtils.SetActive( m_selectedAvatarPremiumFrameAnchor, isPremium );
		UpdatePlayerHalo();

		m_selectedAvatarImage.gameObject.SetActive( true );
		m_selectedAvatarImage.texture = Avatar.Icon;
	}

	#endregion
	#region Event Handlers

	/// <summary>
	/// An empty name closes the screen without saving; otherwise the loading animation shows and
	/// OnServerPing continues once the server answers.
	/// </summary>
	public void OnAcceptButton()
	{
		if ( string.IsNullOrEmpty( NickName ) )
		{
			Close();
			return;
		}

		MonoSingleton<GameClient>.Instance.ShowLoadingAnimation(true);
		MonoSingleton<LoginManager>.Instance.PingServer( OnServerPing );
	}

	/// <summary>
	/// Switch-off notifications, such as the group sends to the previous selection, are ignored;
	/// only the icon switched on updates Avatar and the preview.
	/// </summary>
	private void OnAvatarSelected( bool a_on, PlayerHandleIconView a_selected )
	{
		if ( !a_on )
		{
			return;
		}

		Avatar = a_selected;
		StartCoroutine( WaitForSelectedIcon() );
	}

	public void OnNickNameChanged()
	{
		UpdateConfirmButton();
	}

	/// <summary>
	/// Limited or absent connectivity counts as failure whatever the ping says; other statuses use
	/// the ping's own result. On failure the loading animation is hidden and a network-unavailable
	/// popup is shown.
	/// </summary>
	protected void OnServerPing(PingService a_ping, ReachabilityStatus a_status)
	{
		bool pingSucceeded = true;
		switch (a_status)
		{
			case ReachabilityStatus.No_Connection:
			case ReachabilityStatus.WiFi_Limited:
			case ReachabilityStatus.Mobile_Limited:
				pingSucceeded = false;
				break;
			default:
				pingSucceeded = a_ping.IsSuccessful;
				break;
		}

		if (pingSucceeded)
		{
			// The name is sent only when the user has no valid handle; in update mode it stays
			// null so only the avatar changes.
			string playerHandleName = null;
			KIWrapLocalUser user = UnityEngine.Social.localUser as KIWrapLocalUser;
			if (user.playerHandle == null || user.playerHandle.isValidHandle == false)
			{
				playerHandleName = NickName;
			}

			Logger.LogStatus(SUBSYSTEM, string.Format("Setting Player Handle - Name[{0}] AvatarKey[{1}]", playerHandleName, AvatarKey));
			// With neither a name nor an avatar key there is nothing to send, so success is
			// reported directly.
			if (!string.IsNullOrEmpty(playerHandleName) || AvatarKey != null)
			{
				LocalPlayerHandle.SetPlayerHandle(playerHandleName, AvatarKey, OnPlayerHandleSet, null);
			}
			else
			{
				OnPlayerHandleSet(P.PlayerHandleResult.Success);
			}
		}
		else
		{
			MonoSingleton < GameClient >.Instance.ShowLoadingAnimation(false);
			GenericPopupControl.DisplayWindow(null, MonoSingleton<CoreGameData>.Instance.MessageNetworkUnavailable.Text, GenericPopupControl.ButtonType.OK);
		}
	}

	/// <summary>
	/// Trims the name field and hides the loading animation, then branches: success notifies and
	/// closes; taken, invalid and special-character results show their messages; any other result
	/// shows the internal error message, and every non-success case leaves the screen open.
	/// </summary>
	protected void OnPlayerHandleSet( P.PlayerHandleResult a_result )
	{
		Logger.LogStatus( SUBSYSTEM, "OnPlayerHandleSet - " + a_result );
		NickName = NickName.Trim( );
		MonoSingleton<GameClient>.Instance.ShowLoadingAnimation(false);
		switch ( a_result )
		{
			case P.PlayerHandleResult.Success:
				if ( OnPlayerHandleVerified != null )
				{
					OnPlayerHandleVerified();
				}
				Close();
				break;
			case P.PlayerHandleResult.PlayerHandleTaken:
				GenericPopupControl.DisplayWindow	(	null,
														m_messagePlayerHandleTaken.Text,
														GenericPopupControl.ButtonType.OK );
			break;
		case P.PlayerHandleResult.RequiresNonSpecialCharacter:
		case P.PlayerHandleResult.PlayerHandleInvalid:
				GenericPopupControl.DisplayWindow	(	null,
														m_messagePlayerHandleInvalid.Text,
														GenericPopupControl.ButtonType.OK );
				break;
			default:
				GenericPopupControl.DisplayWindow	(	null,
														MonoSingleton<CoreGameData>.Instance.MessageInternalError.Text,
														GenericPopupControl.ButtonType.OK );
				break;
		}
	}

	/// <summary>
	/// Shows the halo only when the local user is a KIWrapUser whose friend data has HasHalo set;
	/// otherwise hides it.
	/// </summary>
	private void UpdatePlayerHalo()
	{
		KIWrapUser localFacebookUser = UnityEngine.Social.localUser as KIWrapUser;
		FriendManager.EverFriendData playerEverFriendData = null;
		if (localFacebookUser != null)
		{
			playerEverFriendData = MonoSingleton<FriendManager>.Instance.GetEverFriendData(localFacebookUser);
		}

		if (playerEverFriendData == null)
		{
			UIUtils.SetActive(m_haloAnchor, false);
			return;
		}

		UIUtils.SetActive(m_haloAnchor, playerEverFriendData.HasHalo);
	}

	/// <summary>
	/// Subscribed between Init and Close.
	/// </summary>
	private void OnFriendDataUpdated()
	{
		UpdatePlayerHalo();
	}

	#endregion
	#region Private Properties

	private PlayerHandleIconView	m_selectedAvatar		= null;
	/// <summary>
	/// Filled by CacheIconPrefab; null until the first entry is added.
	/// </summary>
	private UnityEngine.GameObject	m_iconPrefabCache		= null;

	#endregion
}
