using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Facebook user profile that is filled from Facebook data and can load its profile picture.
/// Facebook.Unity only sdk does not provide really any callbacks to any request so we need to build this
/// class to handle the request callbacks. Which also allows you queue request on it.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class FBUser : IUserProfile, IUserProfileExt
{ 
	#region Public Variables
	#endregion

	#region Protected Variables

	[JsonProperty("id")]
	protected string m_id;
		
	protected Texture2D m_image;
	protected bool m_isFriend = false;
	protected UserState m_state;

	[JsonProperty("first_name")]
	protected string m_firstName;

	[JsonProperty("last_name")]
	protected string m_lastName;

	#endregion

	#region Private Variables

	protected int m_imageWidth;
	protected int m_imageHeight;
	protected bool m_loadingImage;
	protected System.Action<bool> m_loadingImageCallback;

	private struct LoadImageRequest
	{
		public System.Action<bool> m_callback;
		public int m_imageHeight;
		public int m_imageWidth;
	}

	private Queue<LoadImageRequest> m_imageRequests = new Queue<LoadImageRequest>();

	#endregion

	#region Constructors
	public FBUser() { }
	#endregion

	#region Public Methods

	public virtual string id
	{
		get { return m_id; }
	}

	public virtual Texture2D image
	{
		get { return m_image; }
	}

	public virtual bool isFriend
	{
		get { return m_isFriend; }
	}

	public virtual UserState state
	{
		get { return m_state; }
	}

	public virtual string userName
	{
		get { return m_firstName; }
	}

	public void SetImage(Texture2D a_image)
	{
		m_image = a_image;
	}

	public void SetIsFriend(bool a_value)
	{
		m_isFriend = a_value;
	}

	public void SetState(UserState a_state)
	{
		m_state = a_state;
	}

	public void SetUserID(string a_id)
	{
		m_id = a_id;
	}

	public void SetUserName(string a_name)
	{
		m_firstName = a_name;
	}

	/// <summary>
	/// Loads the image with the specified width and height. If the image is already in memory the callback will be called
	/// almost instantly with the same image. Otherwise the Callback will be called asyncronously after the ProfilePhoto request 
	/// has returned.
	/// </summary>
	/// <param name="a_width">A_width.</param>
	/// <param name="a_height">A_height.</param>
	/// <param name="a_callback">A_callback.</param>
	public void LoadImage(int a_width = 64, int a_height = 64, System.Action<bool> a_callback = null)
	{
		// Rejects non-positive sizes and a missing id at once, reporting failure through the
		// callback rather than starting a request.
		if (a_width <= 0 || a_height <= 0 || String.IsNullOrEmpty(m_id))
		{
			if (a_callback != null)
				a_callback(false);
			return;
		}

		// Only one request runs at a time; m_imageWidth and m_imageHeight describe that in-flight
		// request until LoadImage_CB clears m_loadingImage.
		if (m_loadingImage)
		{
			// Already loading a different sized image? Queue the request
			if (m_imageHeight != a_height || m_imageWidth != a_width)
			{
				LoadImageRequest newRequest = new LoadImageRequest();
				newRequest.m_callback = a_callback;
				newRequest.m_imageWidth = a_width;
				newRequest.m_imageHeight = a_height;

				m_imageRequests.Enqueue(newRequest);
			}
			// Otherwise
			else if (a_callback != null)
				m_loadingImageCallback += a_callback;

			return;
		}

		// Image already loaded, no need to do anything
		if (null != m_image && m_imageHeight == a_height && m_imageWidth == a_width)
		{
			if (a_callback != null)
				a_callback(true);
			return;
		}

		m_imageWidth = a_width;
		m_imageHeight = a_height;
		m_loadingImage = true;

		// Register callback if one exists
		if (a_callback != null)
			m_loadingImageCallback = a_callback;

		// Id for URL
		string urlId = (this is ILocalUser) ? "me" : m_id;
		// Start a "ProfilePhoto" request to the Facebook servers.

		string url = string.Format("{0}/picture?redirect=true&type=normal&height={1}&width={2}",
		                           urlId, m_imageHeight, m_imageWidth);

		FB.API(url, Facebook.HttpMethod.GET, LoadImage_CB);
	}

	public bool IsImageLoaded(int a_width, int a_height)
	{
		return (!m_loadingImage && null != m_image && m_imageWidth == a_width && m_imageHeight == a_height);
	}

	/// <summary>
	/// If the image has been loaded you can use this function to clear any stored loaded profile images.
	/// </summary>
	public void ClearImage()
	{
		m_image = null;
	}

	void IUserProfileExt.LoadImage(int a_type, Action<bool> a_callback)
	{
		throw new System.NotSupportedException();
	}

	bool IUserProfileExt.IsImageLoaded(int a_type)
	{
		throw new System.NotSupportedException();
	}


	private void LoadImage_CB(FBResult a_result)
	{
		// An empty error string counts as success, but a null texture still turns it into a
		// failure below.
		bool success = string.IsNullOrEmpty(a_result.Error);

		if (!success)
		{
			Debug.LogWarning(string.Format("LoadImage_CB error for id {0}: {1}", id, a_result.Error ));
		}
		else
		{
			SetImage(a_result.Texture);
			if (m_image == null)
			{
				success = false;

				Debug.LogError(string.Format("LoadImage_CB success but texture is null for id {0}: {1}", id, a_result.Text) );
			}
		}	

		// Cleared before the callbacks run so a callback that calls LoadImage starts a fresh
		// request instead of being queued.
		m_loadingImage = false;

		if (m_loadingImageCallback != null)
		{
			System.Action<bool> callback = m_loadingImageCallback;
			m_loadingImageCallback = null; // Clear callback
			callback(success);
		}

		// More image requests to fill? Parse them until one starts loading a photo
		while (!m_loadingImage && m_imageRequests.Count > 0)
		{
			LoadImageRequest request = m_imageRequests.Dequeue();
			LoadImage(request.m_imageWidth, request.m_imageHeight, request.m_callback);
		}
	}

	#endregion

	#region Local Methods
	#endregion
}
