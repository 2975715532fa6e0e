// Stands in for the Facebook SDK (FB, FBResult, namespace Facebook): the sign-in service. It initialises,
// but nobody is logged in: a login attempt, a Graph call, a feed post or an app request ends with an error result.
using System.Collections.Generic;
using Facebook;
using UnityEngine;

public static class FB
{
	private const string NOT_LOGGED_IN = "Not logged in to Facebook: no Facebook sign-in in this build";

	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn { get { return false; } }

	public static string UserId { get { return string.Empty; } }

	public static string AccessToken { get { return string.Empty; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		IsInitialized = true;
		if (onInitComplete != null)
			onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		Fail(callback);
	}

	public static void Logout()
	{
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		Fail(callback);
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
		string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
		Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		Fail(callback);
	}

	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		Fail(callback);
	}

	// The error also comes as a Graph error body, which callers parse for its code and message.
	private static void Fail(FacebookDelegate a_callback)
	{
		if (a_callback != null)
			a_callback(new FBResult("{\"error\":{\"message\":\"" + NOT_LOGGED_IN + "\"}}", NOT_LOGGED_IN));
	}

	public abstract class CompiledFacebookLoader : MonoBehaviour
	{
		protected abstract IFacebook fb { get; }
	}
}

public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }

	// Only a picture request that succeeds carries a texture; none does here.
	public Texture2D Texture { get { return null; } }
}

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		DELETE
	}

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isGameShown);

	public delegate void FacebookDelegate(FBResult result);

	public interface IFacebook
	{
	}

	// The platform implementation that a loader hands to the SDK; none signs in here.
	public class IOSFacebook : MonoBehaviour, IFacebook
	{
	}

	public static class FBComponentFactory
	{
		// One hidden object holds the SDK's components.
		public static T GetComponent<T>() where T : MonoBehaviour
		{
			GameObject holder = GameObject.Find("FacebookSDK");
			if (holder == null)
			{
				holder = new GameObject("FacebookSDK");
				holder.hideFlags = HideFlags.HideAndDontSave;
			}

			T component = holder.GetComponent<T>();
			return component != null ? component : holder.AddComponent<T>();
		}
	}
}
