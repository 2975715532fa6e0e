/*
 * Loads prefabs by template ID in the background, takes a pooled instance of each one and parks it
 * at SafeBakePosition. For every renderer's shared material it asks TextureBaker to render a
 * texture from a renamed copy of that material. It then hands the instance back to the pool. One
 * list holds template IDs whose loads are still running, and the other holds render requests
 * waiting for their completion callback. HasCompletedAllRequests is true only when both lists are
 * empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Platform.Utility;

public class TextureRenderRequester : Singleton<TextureRenderRequester>
{
	// Hide renderers in valid "empty" coords until load has complete
	private static readonly Vector3 SafeBakePosition = new Vector3(0.0f, 0.0f, -1000.0f);
	
	/// <summary>
	/// Pairs a baker request with the original shared material, so duplicates can be spotted by
	/// material.
	/// </summary>
	protected class RenderRequest
	{
		public RenderRequest(TextureRequest a_texture, Material a_material)
		{
			TextureRequest = a_texture;
			RequestedMaterial = a_material;
		}
		
		public TextureRequest TextureRequest  { get; private set; }
		public Material RequestedMaterial { get; private set; }
		
		public void OnTextureComplete()
		{
			if (TextureRequest.TargetTexture != null)
			{
				// Concatenation uses the material's string form, so the texture name gains it as a
				// prefix.
				TextureRequest.TargetTexture.name = TextureRequest.SourceMaterial + TextureRequest.TargetTexture.name;
			}				
		}
	}
	
	protected List<int> m_asyncLoadsInProgress = new List<int>();
	protected List<RenderRequest> m_activeTextureRenderRequests = new List<RenderRequest>();

	
	public bool HasCompletedAllRequests
	{
		get 
		{
			return m_asyncLoadsInProgress.Count == 0 && m_activeTextureRenderRequests.Count == 0;
		}
	}
		
	public void IssueTextureRequest(GameObject prefab)
	{
		uint templateID = PoolUtility.GetTemplateID(prefab);
		IssueTextureRequest((int)templateID);
	}
	
	public void IssueTextureRequest(int a_tid)
	{
		// A second call for an ID whose load is still running is ignored.
		if (a_tid == tid.NULL || m_asyncLoadsInProgress.Contains(a_tid))
		{
			return;
		}
		
		m_asyncLoadsInProgress.Add(a_tid);
		
		Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GameObject>(a_tid, delegate(object a_loaded) 
		{
			// Removed before the type check, so a failed or wrong-typed load still clears its
			// entry and cannot hold HasCompletedAllRequests false.
			m_asyncLoadsInProgress.Remove(a_tid);
			
			if (a_loaded == null || !(a_loaded is GameObject))
			{
				return;
			}
			
			RequestTextureForLoadedPrefab(a_loaded as GameObject);
		}), "TextureRenderRequester");
	}
	
	private void RequestTextureForLoadedPrefab(GameObject prefab)
	{		
		uint templateID = PoolUtility.GetTemplateID(prefab);
		if (templateID == tid.NULL || MonoSingleton<GameClient>.Instance.PoolManager.HasPreloaded(templateID))
		{
			return;
		}
		
		GameObject instanceObject = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(prefab);
		if (instanceObject == null)
		{
			return;
		}
		
		instanceObject.transform.localPosition = SafeBakePosition;
		
		// An instance that already carries BakedTexture issues no requests, but it is still
		// returned to the pool below.
		BakedTexture existing = instanceObject.GetComponent<BakedTexture>();
		if (existing == null)
		{		
			Renderer[] rends = instanceObject.GetComponentsInChildren<Renderer>(true);
	
			foreach (Renderer rend in rends)
			{
				if (rend == null || rend.sharedMaterial == null)
				{
					continue;
				}

				// For example, a 512-wide main texture gives a 512 request; a material without a
				// main texture falls back to the default width.
				int texResolution = (rend.sharedMaterial.mainTexture != null) ? rend.sharedMaterial.mainTexture.width : TextureBaker.DEFAULT_TEXTURE_WIDTH;
				IssueTextureRequest(instanceObject, rend.sharedMaterial, texResolution, instanceObject);
			}
		}

		// Returned whether or not any request was issued, because the requests hold material
		// copies rather than the instance.
		MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(instanceObject);
	}
	
	private void IssueTextureRequest(GameObject a_instanceObject, Material a_material, int a_textureSize, GameObject a_tempObj)
	{
		// Matches on the original shared material; once its request completes and is removed, that
		// material can be requested again.
		RenderRequest existingReq = m_activeTextureRenderRequests.Find(delegate (RenderRequest req) { return req.RequestedMaterial == a_material; }); 
		if (existingReq != null)
		{
			return;
		}
		
		// The copy is renamed and sent to the baker, which leaves the shared material's name
		// unchanged.
		Material mat_copy = new Material(a_material);
		mat_copy.name = mat_copy.name + " for (TRR:" + a_tempObj.name + ")";
		TextureRequest req =  TextureBaker.instance.RequestTexture(mat_copy, new List<MaterialProperty>(),
																	  a_textureSize, false, this.OnTextureRenderComplete, false, true);
		// The request keeps its own copy, name included.
		UnityEngine.Object.Destroy(mat_copy);
		RenderRequest newReq = new RenderRequest(req, a_material);
		m_activeTextureRenderRequests.Add(newReq);	
	}
	
	private void OnTextureRenderComplete(TextureRequest a_completedRequest)
	{
		// Matched by reference; a completed request that this object did not issue is ignored.
		RenderRequest request = m_activeTextureRenderRequests.Find(delegate (RenderRequest req) { return req.TextureRequest == a_completedRequest; });
		if (request == null)
		{
			return;
		}
		
		m_activeTextureRenderRequests.Remove(request);
		request.OnTextureComplete();
	}

}
