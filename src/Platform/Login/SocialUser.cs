/*
 * Base for a social account profile that fetches its picture through a subclass loader and caches
 * one texture together with the parameters it was loaded with. LoadImage answers from the cache,
 * joins a running load that has the same parameters, or queues requests with other parameters
 * until that load finishes. OnImageLoadedFromAccount ends each load: it stores the texture, fires
 * the waiting callbacks once, then replays the queue. Calling ClearImage during a load arranges
 * for the arriving image to be dropped as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Platform.Login
{
	public abstract class SocialUser : IUserProfileExt
	{
		/// <summary>
		/// Compared by Size alone, so two separate Normal instances count as the same request.
		/// </summary>
		public class ImageLoadParams : SocialImageLoadParams, IEquatable<ImageLoadParams>
		{
			public enum ImageSize
			{
				Small = 0,
				Normal = 1
			}

			public ImageLoadParams(ImageSize a_size = ImageSize.Normal)
			{
				Size = a_size;
			}

			public ImageSize Size { get; private set; }

			public override bool Equals(object a_obj)
			{
				return Equals(a_obj as ImageLoadParams);
			}

			public override int GetHashCode()
			{
				return Size.GetHashCode();
			}

			public bool Equals(ImageLoadParams a_other)
			{
				return this == a_other;
			}

			public static bool operator ==(ImageLoadParams a_lhs, ImageLoadParams a_rhs)
			{
				if (ReferenceEquals(a_lhs, a_rhs))
					return true;

				if (ReferenceEquals(a_lhs, null))
					return false;

				if (ReferenceEquals(null, a_rhs))
					return false;

				return a_lhs.Size == a_rhs.Size;
			}

			public static bool operator !=(ImageLoadParams a_lhs, ImageLoadParams a_rhs)
			{
				return !(a_lhs == a_rhs);
			}
		}

		/// <summary>
		/// A request that arrived while a load with other parameters was running, kept with its
		/// callback for replay.
		/// </summary>
		private struct LoadImageRequest
		{
			public Action<bool> OnRequestFinished;
			public ImageLoadParams m_params;
		}

		/// <summary>
		/// Multicast delegate gathering every caller waiting on the current load.
		/// </summary>
		private Action<bool> OnLoadComplete;
		private Queue<LoadImageRequest> m_imageRequests = new Queue<LoadImageRequest>();

		protected SocialUser() { }

		protected Texture2D CachedImage { get; private set; }

		private bool LoadingImage { get; set; }

		private ImageLoadParams CachedImageParams { get; set; }

		protected abstract void LoadImageFromAccount(ImageLoadParams a_params, Action<Texture2D> OnLoadedFromAccount);

		public virtual void Clear()
		{
			ClearImage();
		}

		public void ClearImage()
		{
			CachedImage = null;
			if (LoadingImage)
			{
				m_imageRequests.Clear();
				// The running load would refill CachedImage when it finishes, so this handler
				// clears it again at that point. Queued requests are dropped.
				OnLoadComplete += ClearImageOnLoadComplete;
			}
		}

		public bool IsImageLoaded(SocialImageLoadParams a_params)
		{
			ImageLoadParams imageParams = a_params as ImageLoadParams;
			// True only when idle, holding a texture, and the parameters match by Size. An
			// argument that is not ImageLoadParams becomes null and never matches a set
			// CachedImageParams.
			return !LoadingImage && CachedImage != null && CachedImageParams == imageParams;
		}

		public void LoadImage(SocialImageLoadParams a_params, Action<bool> OnImageLoaded)
		{
			ImageLoadParams imageParams = a_params as ImageLoadParams;
			if (imageParams == null)
			{
				if (OnImageLoaded != null)
					OnImageLoaded(false);

				return;
			}

			if (LoadingImage)
			{
				// Different parameters cannot share the running load, so they wait. Matching ones
				// just add their callback.
				if (CachedImageParams != imageParams)
				{
					LoadImageRequest request = new LoadImageRequest();
					request.OnRequestFinished = OnImageLoaded;
					request.m_params = imageParams;
					m_imageRequests.Enqueue(request);
				}
				else if (OnImageLoaded != null)
				{
					OnLoadComplete += OnImageLoaded;
				}

				return;
			}

			if (IsImageLoaded(imageParams))
			{
				if (OnImageLoaded != null)
					OnImageLoaded(true);

				return;
			}

			// Both are set before the loader runs, so a loader that completes at once finds the
			// right state.
			LoadingImage = true;
			CachedImageParams = imageParams;
			if (OnImageLoaded != null)
				OnLoadComplete += OnImageLoaded;

			LoadImageFromAccount(CachedImageParams, OnImageLoadedFromAccount);
		}

		private void ClearImageOnLoadComplete(bool a_success)
		{
			ClearImage();
		}

		private void OnImageLoadedFromAccount(Texture2D a_image)
		{
			LoadingImage = false;
			CachedImage = a_image;
			// Detaching first lets a callback start a new load whose callbacks are not fired by
			// this completion.
			Action<bool> onLoadComplete = OnLoadComplete;
			OnLoadComplete = null;
			if (onLoadComplete != null)
			{
				// Reports false when the loader delivered a null texture.
				onLoadComplete(IsImageLoaded(CachedImageParams));
			}

			// Queued requests are started until one starts a load; one answered from the cache starts
			// none. The rest wait for that load to finish.
			while (!LoadingImage && m_imageRequests.Count > 0)
			{
				LoadImageRequest request = m_imageRequests.Dequeue();
				LoadImage(request.m_params, request.OnRequestFinished);
			}
		}
	}
}
