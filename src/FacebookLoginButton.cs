using UnityEngine;

public class FacebookLoginButton : MonoBehaviour 
{
	// ---------------------------- Internal Data -------------------------------------

	public const string SUBSYSTEM = "FacebookLoginButton";

	[SerializeField]
	private Animator m_animator	= null;

	// ---------------------------- Unity Methods -------------------------------------

	private void Start()
	{
		// A missing reference is logged, then filled from this object's own Animator.
		if(m_animator == null)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM,"Animator not referenced - " + this);
			m_animator	= GetComponent<Animator>();
		}

		UpdateAnimation();

		if(Platform.Utility.MonoSingleton<LoginManager>.HasInstance)
		{
			Platform.Utility.MonoSingleton<LoginManager>.Instance.OnReady += OnLoggedIn;
		}
	}

	void OnDestroy()
	{
		if(Platform.Utility.MonoSingleton<LoginManager>.HasInstance)
		{
			Platform.Utility.MonoSingleton<LoginManager>.Instance.OnReady -= OnLoggedIn;
		}
	}

	// ---------------------------- Button methods -------------------------------------

	/// <summary>
	/// Invoked once the button is pressed
	/// </summary>
	public void OnClick()
	{

		// A connected player sees the profile window; otherwise the connect popup opens with no
		// exit callback.
		if(IsLoggedIn())
		{
			// launch window
			FacebookDisplay.DisplayWindow();
		}
		else
		{
			// launch connect window
			FacebookConnectPopup.DisplayWindow(null, false);
		}
	}

	public static bool IsLoggedIn()
	{
		return LoginManager.IsLoggedInToFacebook();
	}

	/// <summary>
	/// Invoked once logged
	/// </summary>
	private void OnLoggedIn()
	{
		// Login readiness events keep the LoggedIn animator flag in step with the login state.
		UpdateAnimation();
	}

	/// <summary>
	/// Updates the button's animation depending on login state.
	/// </summary>
	private void UpdateAnimation()
	{
		if(m_animator != null)
		{
			m_animator.SetBool("LoggedIn", IsLoggedIn());
		}
	}
}
