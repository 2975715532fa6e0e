using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single shared popup instance. Create reuses the existing instance and only re-parents it.
/// </summary>
public class SimplePopup : MonoBehaviour
{
	[SerializeField] private Text m_text;

	public static SimplePopup m_instance;

	public void Show(string a_message = null)
	{
		if(m_text != null)
		{
			// With no message, the text is set to null and shows as empty.
			m_text.text = a_message;
		}

		gameObject.SetActive(true);
	}

    public static void Create(Transform parent, int a_tid)
    {
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<SimplePopup>(a_tid);
        }

        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), parent, -1, true);
    }

	public static void Create(Transform parent, AssetPath m_path)
	{
		if (m_instance == null)
		{
			m_instance = AssetFactory.Instance().InstantiateComponent<SimplePopup>(m_path);
		}
		
		EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), parent, -1, true);
	}

	public static void Destroy()
	{
		if(m_instance != null)
		{
			// Destroy is deferred, so the instance is cleared at once to let a later Create build
			// a new one.
			GameObject.Destroy(m_instance.gameObject);
		}

		m_instance = null;
	}

	public void DestroyPopUp()
	{
		//called by our close button
		if(m_instance != null)
		{
			GameObject.Destroy(m_instance.gameObject);
		}
		m_instance = null;
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Wire me up to Events/ActionableEvents
	/// </summary>
	/// <param name="a_participant">Unused, but required for our events</param>
	/// <param name="a_event">Unused, but required for our events</param>
	private void OnBackButton( EventParticipant a_participant, ClickerEvents a_event )
	{
		// Marks the back-button event as handled before the popup is destroyed.
		var data = a_participant.GetDataByType<BackButtonEventData>();
		if( data != null )
			data.Complete = true;

		Destroy();
	}

	private void Start()
	{
		if(Platform.Utility.MonoSingleton<GameClient>.HasInstance)
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent( ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton );
		}
	}

	private void OnDestroy()
	{
		if(Platform.Utility.MonoSingleton<GameClient>.HasInstance)
		{
			// if a DoD is occuring this will fail since the GameClient is partially destroyed.
			// it is safe not to unregister because it is an autoclean type event.
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent( ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton );
		}
	}
}
