/*
 * Serializes texture bakes for the scene. Callers enqueue TextureRequests, and a coroutine started
 * in Start takes them in FIFO order. It renders the source material onto a quad through a child
 * camera into a temporary RenderTexture and reads the pixels back into a new Texture2D. Results
 * can be kept in an optional most-recently-used cache keyed by CacheID, which GradientSet also
 * shares for its lookup textures; the cache is absent until SetCacheSize gets a positive size.
 * Without it, or when a request bypasses it, the texture is destroyed right after its completion
 * callback. The static instance is assigned only in Start, so BakedTexture falls back to
 * FindObjectOfType.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Platform;
using Platform.Logging;

public class TextureBaker : MonoBehaviour
{
	public const int DEFAULT_TEXTURE_WIDTH = 256;

	[SerializeField] private Renderer quad;
	[SerializeField] private Camera renderCam;

	[TemplateIDField(typeof(GradientSetsTemplate), "Gradient Sets", "Gradient Sets")]
	[SerializeField]
	private int m_gradientSetsTID;

	public static TextureBaker instance;
	
	public class CacheEntry
	{
		public int id;
		public Texture2D result;
		public CacheEntry (int a_id, Texture2D a_result)
		{
			id = a_id;
			result = a_result;
		}
	}

	/// <summary>
	/// List ordered from most to least recently used: FindCacheEntry removes a hit and the caller
	/// reinserts it at index 0, and TrimCache drops from the end, so the least recently used entry
	/// is evicted first.
	/// </summary>
	private class TextureCache
	{
		private int size;
		private int reqs, hits;
		private List<CacheEntry> textureCache = new List<CacheEntry>();
		public TextureCache (int a_size)
		{
			size = a_size;
		}

		public CacheEntry FindCacheEntry (int a_id)
		{
			++reqs;
			for (int x = 0; x < textureCache.Count; ++x)
			{
				if (textureCache[x].id == a_id)
				{
					++hits;
					CacheEntry a_temp = textureCache[x];
					textureCache.RemoveAt(x);	// Remove and return, the calling code will add to the front of the queue

					return a_temp;
				}
			}

			return null;
		}

		public void AddCacheEntry(CacheEntry a_cacheEntry)
		{
			textureCache.Insert(0, a_cacheEntry);
			TrimCache();
		}

		public void TrimCache()
		{
			while (textureCache.Count > size)
			{
				textureCache.RemoveAt(textureCache.Count-1);
			}
		}

		public void ClearCache ()
		{
			reqs = hits = 0;
			if (textureCache.Count > 0)
			{
				textureCache.Clear();
			}
		}

		public void SetCacheSize (int a_size)
		{
			reqs = hits = 0;
			size = a_size;
			TrimCache();
		}

		public string GetCacheStats ()
		{
			if (size < 1)
				return "Cache disabled.";

			// E.g. size 10 with 4 entries reports 40%, and 8 requests with 6 hits report 75%.
			string stats = "\nTextureBaker Stats:\n"
				+ "size: " + size.ToString() + ", used: "+ textureCache.Count + ", " + (int)(100.0f * (textureCache.Count/(float)size)) + "%";

			if (reqs > 0)
			{
				stats += "\nreqs: " + reqs + ", hits: " + hits +",  " + (int)((hits / (float)reqs) * 100.0f) + "%";
			}

			return stats;
		}
	}
	
	private TextureCache textureCache = null;

    private GradientSetsTemplate m_gradientSetsData = null;
    public GradientSetsTemplate GradientSetsData
    {
        get
        {
            if (tid.IsNull(m_gradientSetsTID))
            {
                return null;
            }

            if (m_gradientSetsData == null)
            {
                m_gradientSetsData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GradientSetsTemplate>(m_gradientSetsTID, 1, AssetCacher.FlushMethod.Remove);
            }

            return m_gradientSetsData;
        }
    }

	void Start ()
	{
		instance = this;
		if (renderCam == null)
		{
			renderCam = gameObject.GetComponentInChildren<Camera> (true);
		}

		if (quad == null)
		{
			quad = gameObject.GetComponentInChildren<Renderer> (true);
		}
		
		Runnable.Run (PerformBakeCR(), "TextureBaker::PerformBake");
	}

	private List<TextureRequest> m_textureRequests = new List<TextureRequest>();

	public TextureRequest RequestTexture (Material src, List<MaterialProperty> properties,
	                                      int size, bool mip, Action<TextureRequest> onComplete, bool a_bDoLowMemTest, bool a_byPassCache = false)
	{
		// Halving happens before the request is built, e.g. 512 becomes 256; the returned request
		// completes later, when the coroutine reaches it.
		if (a_bDoLowMemTest && SystemProfile.LowMemory)
		{
			size /= 2;
		}

		TextureRequest request = new TextureRequest (src, properties, size, mip, onComplete, a_byPassCache, 0);
		m_textureRequests.Add (request);
		return request;
	}

	private IEnumerator PerformBakeCR ()
	{
		bool bakeStarted = false;
		// A call that returns true (a skipped request, a cache hit, or any bake in edit mode) runs
		// the next call without yielding. A false return yields, unless the previous call returned
		// true; in that case the flag resets and one more call runs first.
		while (true)
		{
			bool bakePerformed = PerformNextBake ();
			if (!bakePerformed && !bakeStarted)
			{
				yield return null;
			}
			else
			if (!bakePerformed && bakeStarted)
			{
				bakeStarted = false;
			}
			else
			{
				bakeStarted = true;
			}
		}
	}

	private bool PerformNextBake ()
	{
		// NOTE: Texture2D apply needs to be called on the main thread

		if (m_textureRequests.Count == 0)
		{
			return false;
		}

		TextureRequest request = m_textureRequests[0];
		m_textureRequests.RemoveAt(0);

		// Invalidated requests are dropped here, after being dequeued, with no rendering and no
		// callback.
		if (!request.IsValid)
		{
			request.Clear();
			return true;	// Don't render this request
		}

		int cacheID = request.CacheID;
		if (textureCache != null && !request.BypassCache)
		{
			CacheEntry cacheEntry = textureCache.FindCacheEntry(cacheID);
			if (cacheEntry != null)
			{
				// Cache hits complete without rendering and are moved back to the front of the
				// cache.
				request.TargetTexture = cacheEntry.result;
				request.OnTextureComplete ();
				textureCache.AddCacheEntry(cacheEntry);
				return true;
			}
		}

		if (quad == null || renderCam == null)
		{
			if (quad == null)
			{
				Platform.Logging.Logger.LogError("TEXTUREBAKER", "No renderer set or found in children");
			}
			else
			{
				Platform.Logging.Logger.LogError("TEXTUREBAKER", "No camera set or found in children");
			}

			return false;
		}

		// Replace quad with new material
		quad.sharedMaterial = request.SourceMaterial;
		
		// Apply Material properties
		if (request.Properties != null)
		{
			foreach (MaterialProperty v in request.Properties)
			{
				v.Apply(this, request.SourceMaterial);
			}
		}
		
		// Create RenderTexture for cam
		RenderTexture rt = RenderTexture.GetTemporary (request.TextureSize, request.TextureSize, 24);
		rt.DiscardContents ();
		// ReadPixels below copies from RenderTexture.active, so the target must stay active until
		// after the readback.
		RenderTexture.active = rt;
        renderCam.gameObject.SetActive(true);
        quad.gameObject.SetActive(true);
        renderCam.targetTexture = rt;
		renderCam.aspect = 1.0f;
		renderCam.Render();
		Graphics.Blit (request.SourceMaterial.mainTexture, rt, request.SourceMaterial);	// This is needed to ensure textures
																			// smaller than RenderTexture get bit
																			// correctly. (no opengl:sample ({x,y}_256)
																			// error)
		
		// Bake Texture
		request.TargetTexture = new Texture2D (request.TextureSize, request.TextureSize, TextureFormat.RGB24, request.MipMap);
		request.TargetTexture.ReadPixels (new Rect (0, 0, request.TextureSize, request.TextureSize), 0, 0);
		// Uploads without generating mipmaps and releases the CPU-side copy, leaving the texture
		// non-readable; RGB24 also drops alpha.
		request.TargetTexture.Apply (false, true);
		string baseName = "null";
		if (request.SourceMaterial != null)
		{
			if (request.SourceMaterial.mainTexture != null)
			{
				baseName = request.SourceMaterial.mainTexture.name;
			}
			else
			{
				baseName = request.SourceMaterial.name;
			}
		}
		// E.g. a 256 request from a material whose main texture is named Rock gives "256x256
		// Generated from Rock".
		request.TargetTexture.name = request.TextureSize + "x" + request.TextureSize + " Generated from " + baseName;
		renderCam.targetTexture = null;
        renderCam.gameObject.SetActive(false);
        quad.gameObject.SetActive(false);
        quad.sharedMaterial = null;
		
		// Clean up
		RenderTexture.ReleaseTemporary (rt);
		RenderTexture.active = null;

		// The callback runs before caching or destruction, so in the bypass case it receives the
		// texture before Destroy is requested.
		request.OnTextureComplete ();

		if (textureCache != null && !request.BypassCache)
		{
			textureCache.AddCacheEntry (new CacheEntry(request.CacheID, request.TargetTexture));
		}
		else
		{
			TextureBypassedCacheHandler(request.TargetTexture);
		}

		// In play mode a rendered bake returns false so the coroutine can yield; in edit mode it
		// returns true and draining continues.
		return !Application.isPlaying;
	}

	public string GetCacheStats()
	{
		if (textureCache != null)
		{
			return textureCache.GetCacheStats();
		}
		return string.Empty;
	}

	public void ClearCache()
	{
		if (textureCache != null)
		{
			textureCache.ClearCache();
		}
	}

	public void SetCacheSize (int p)
	{
		// p > 0 creates the cache or resizes it, trimming the oldest entries; p <= 0 discards the
		// cache and all its entries, and a null cache with p <= 0 stays null.
		if (textureCache == null && p > 0)
		{
			textureCache = new TextureCache(p);
		}
		else
		if (textureCache != null && p <= 0)
		{
			textureCache = null;
		}
		else
		if (textureCache != null)
		{
			textureCache.SetCacheSize(p);
		}
	}

	public bool HasCache ()
	{
		return textureCache != null;
	}
	
	/// <summary>
	/// Needs an existing cache; GradientSet.GetTexture checks HasCache before calling this or
	/// AddCacheEntry.
	/// </summary>
	public CacheEntry FindCacheEntry (int a_id)
	{
		return textureCache.FindCacheEntry(a_id);
	}

	public void AddCacheEntry(CacheEntry a_cacheEntry)
	{
		textureCache.AddCacheEntry (a_cacheEntry);
	}

	protected void TextureBypassedCacheHandler(Texture2D a_texture)
	{
		if(a_texture == null)
		{
			return;
		}
		UnityEngine.Object.Destroy(a_texture);
	}
}
