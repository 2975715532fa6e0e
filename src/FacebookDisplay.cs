using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Platform;
using Platform.Logging;
using Platform.Utility;
using Platform.Login.AuthV1;

public class FacebookDisplay : PlayerAvatarItem
{
	public const		string			SUBSYSTEM			= "FacebookDisplay";
	
	private const		int				FACEBOOK_WINDOW_TID = 1472039224;
	
	[SerializeField]
	[Tooltip("RawImage to set to the Facebook Avatar")]
	private				RawImage		m_avatarImage		= null;
	[SerializeField]
	[Tooltip("Text to set to the Player Handle Name")]
	private				Text			m_handleNameText	= null;
	
	private 			bool 			m_loadingAnim		= false;
	
	/// <summary>
	/// Display new window using given parameters
	/// </summary>
	public static FacebookDisplay DisplayWindow()
	{
		// create new item
		FacebookDisplay item = AssetFactory.Instance().InstantiateComponent<FacebookDisplay>(FACEBOOK_WINDOW_TID);
		
		// do we have element ?
		if (item == null)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "DisplayWindow - Unable to create object using AssetPath - " + FACEBOOK_WINDOW_TID);
			// nope - quit
			return null;
		}
		
		// attach it to canvas
		RectTransform rect = item.GetComponent<RectTransform>();
		Transform parent;
		// Prefers the UI manager's canvas, falling back to the first Canvas in the scene.
		if (Game.instance != null && Game.instance.uiManager != null)
		{
			parent = Game.instance.uiManager.Canvas.transform;
		}
		else
		{
			Canvas canvas = UnityEngine.Object.FindObjectOfType(typeof(Canvas)) as Canvas;
			parent = canvas.transform;
		}
		EverUIUtils.SetParent(rect, parent, -1, true);

		// update values
		item.Init();
		
		return item;
	}

	/// <summary>
	/// Initialize values
	/// </summary>
	private void Init()
	{
		// The window is meant only for a connected account; otherwise it closes at once without
		// subscribing to login events.
		if (!LoginManager.IsLoggedInToFacebook())
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "Init - Called even though we are not logged in Facebook. Window only should be opened if logged in to Facebook.");
			Close();
			return;
		}

		if (LoginManager.HasInstance)
		{
			LoginManager.Instance.OnReady += OnLoggedIn;
		}

		KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
		InitializeAvatarItem(localUser);
	}


	void OnDestroy()
	{
		if (LoginManager.HasInstance)
		{
			LoginManager.Instance.OnReady -= OnLoggedIn;
		}
	}

	/// <summary>
	/// Refrehs username
	/// </summary>
	protected override void RefreshName(bool a_kiWrapLoaded)
	{

		KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
		// The name is updated only when the local user is available.
		if (localUser != null)
		{
			UpdateNameText(localUser.userName);
		}
		
		if (m_handleNameText != null) 
		{
			// update text
			string handle = localUser != null && localUser.playerHandle != null && localUser.playerHandle.isValidHandle ? "(" + localUser.playerHandle.userName + ")" : string.Empty;
			m_handleNameText.text = handle;
		}
	}

	/// <summary>
	/// Update the image
	/// </summary>
	private void SetImage(Texture2D a_image)
	{
		// apply only if it is active
		if (m_avatarImage)
		{
			m_avatarImage.texture = a_image;
		}
	}

	/// <summary>
	/// Handler for the image being loaded asyc
	/// </summary>
	private void OnImageLoaded(Texture2D a_image)
	{
		SetImage(a_image);
	}

	/// <summary>
	/// Destroy this window and exit
	/// </summary>
	private void Close()
	{
		Destroy(gameObject);
	}

	private void LogoffUnsubscribed()
	{
		Logoff(true);
	}

	/// <summary>
	/// Starting a new user also resets the locale preference to the default locale.
	/// </summary>
	private void LogoffNewUser()
	{
		Logoff(false);
		AssetFactory.Instance().SetLocalePreference(AssetFactory.GetDefaultLocale().DotNetIsoCode);
	}

	private void Logoff(bool a_useUnsubscribed)
	{
		// Unsubscribed logoff keeps the id; new-user logoff resets it and marks a new user.
		LoginManager.LoginData data = new LoginManager.LoginData();
		data.m_useUnsubscribed = a_useUnsubscribed;
		data.m_newUser = !a_useUnsubscribed;
		data.m_resetId = !a_useUnsubscribed;

		StartCoroutine(WaitForWebFlushCR(data));
	}

	private IEnumerator WaitForWebFlushCR(LoginManager.LoginData a_data)
	{
		GameClient.Instance.ShowLoadingAnimation(true);
		m_loadingAnim = true;

		// Logoff waits until pending persistence data has been flushed.
		while (Singleton<PersistenceManager>.Instance().IsFlushingData)
		{
			yield return null;
		}

		// The loading animation is cleared here only when the logoff attempt did not start;
		// otherwise OnLoggedIn clears it.
		if (!GameClient.AttemptGameLogoff(a_data, true))
		{
			m_loadingAnim = false;
			GameClient.Instance.ShowLoadingAnimation(false);
		}
	}

	/// <summary>
	/// Invoked once logged
	/// </summary>
	private void OnLoggedIn()
	{
		if(m_loadingAnim)
		{
			m_loadingAnim = false;
			GameClient.Instance.ShowLoadingAnimation(false);
		}
		// Chat and guild state are cleared on every login change so the previous account's data is
		// not shown.
		EverChat.DisconnectFromAllChatChannels();

		ChatManager.Instance.ClearMessages();
		EverGuildManager.Instance().SetLocalGuildInfo(null);
		EverGuildManager.Instance().SetLocalPlayerInfo(null);

		// Once no longer connected, the window closes; otherwise the avatar is rebuilt for the
		// current user.
		if (!LoginManager.IsLoggedInToFacebook())
		{
			// we are gone - back out
			Close();
			
			return;
		}
		
		// re-initialize
		KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
		InitializeAvatarItem(localUser);
	}

	// -------------------------- Buttons --------------------------------


	/// <summary>
	/// Open popup window asking if user wants to logout
	/// </summary>

	public void OnLogoutButton()
	{
		GenericPopupControl.DisplayWindow(MonoSingleton<CoreGameData>.Instance.MessageLogOutTitle.Text /* Title */, MonoSingleton<CoreGameData>.Instance.MessageLogOutBody.Text /* displayText */, GenericPopupControl.ButtonType.YES_NO, OnAskNewGame /* OK callback */, DoNothing /* CANCEL callback */, false);
	}

	public void DoNothing()
	{
	}

	public void OnAskNewGame()
	{
		StartCoroutine(OnAskNewGameCR());
	}

	private IEnumerator OnAskNewGameCR()
	{
		// Waits one frame so the logout confirmation can close before the next popup opens.
		yield return null;
		// Yes keeps the unsubscribed data; No starts a new game with a reset id.
		GenericPopupControl.DisplayWindow(MonoSingleton<CoreGameData>.Instance.MessageNewGameTitle.Text, MonoSingleton<CoreGameData>.Instance.MessageNewGameBody.Text, GenericPopupControl.ButtonType.YES_NO, LogoffUnsubscribed /* OK callback */, LogoffNewUser /* CANCEL callback */, false);
	}
	
	/// <summary>
	/// Exit button pressed
	/// </summary>
	
	public void OnCloseButton()
	{
		Close();
	}
}
