/*
 * Loads store icons one request at a time through a static queue and keeps a dictionary of the
 * textures in use, keyed by image path. GetImage queues a request and starts ProcessQueue if it is
 * not running. ProcessQueue steps each request's coroutine in turn. A request tries the web first
 * unless told to prefer the local asset, saves a PNG copy on disk, falls back to that copy, then
 * hands the texture to its callback. Clear, CullUnusedImages and SetImage destroy textures the
 * dictionary no longer needs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using Platform.Logging;
using Platform;
using UnityEngine;

namespace Store
{
	static class ImageCache
	{
		/// <summary>
		/// Textures in use, keyed by the owning item's or category's imagePath; replacing an entry
		/// through SetImage, Clear or CullUnusedImages destroys the texture it held.
		/// </summary>
		static Dictionary<string, Texture2D> m_localImages = new Dictionary<string, Texture2D>();

		/// <summary>
		/// One queued request: where to fetch the image, which disk file backs it, and whom to call
		/// with the result.
		/// </summary>
		class ImageData
		{
			public string Name { get; private set; }
			public string ImagePath { get; private set; }
			public bool PreferLocalAsset { get; private set; }
			public Action<Texture2D> Callback { get; private set; }

			private string m_filePath;
			private string FilePath
			{
				get
				{
					// The name is URL-escaped so it stays a single file name, e.g. "item_" plus an
					// SKU becomes that escaped text plus ".png" inside CacheDirectory.
					return m_filePath ??
						(m_filePath = Path.Combine(CacheDirectory, WWW.EscapeURL(Name) + ".png"));
				}
			}

			private string m_filePathUri;
			private string FilePathUri
			{
				get
				{
					return m_filePathUri ?? (m_filePathUri = !FilePath.Contains(Uri.SchemeDelimiter) ?
							Uri.UriSchemeFile + Uri.SchemeDelimiter + FilePath : FilePath);
				}
			}

			private FileInfo m_fileInfo;
			private FileInfo FileInfo
			{
				get
				{
					return m_fileInfo ?? (m_fileInfo = new FileInfo(FilePath));
				}
			}

			private Texture2D m_iconTexture;

			public ImageData(string a_name, string a_imagePath, bool a_preferLocalAsset, Action<Texture2D> a_callback)
			{
				Name = a_name;
				ImagePath = a_imagePath;
				PreferLocalAsset = a_preferLocalAsset;
				Callback = a_callback;
			}

			/// <summary>
			/// Order matters: the web fetch comes first unless PreferLocalAsset is set. The disk
			/// copy is read only when no texture came back. The callback runs in every case, with
			/// null if both sources failed.
			/// </summary>
			public IEnumerator LoadImageFromCacheOrDownload()
			{
				if (!PreferLocalAsset)
				{
					yield return Runnable.Instance.StartCoroutine(LoadFromWeb());
				}

				if (m_iconTexture == null)
				{
					yield return Runnable.Instance.StartCoroutine(LoadImageFromFile());
				}

				if (Callback != null)
				{
					Callback(m_iconTexture);
				}
			}

			IEnumerator LoadFromWeb()
			{
				// When a disk copy exists, its write time is sent as an RFC 1123 ("r")
				// If-Modified-Since date. An unchanged image then yields no texture here, and the
				// disk copy is loaded next.
				Dictionary<string, string> header = FileInfo.Exists
					? new Dictionary<string, string>() { { "If-Modified-Since", FileInfo.LastWriteTimeUtc.ToString("r") } }
					: null;

				using (var request = OBMELIO.RequestContents(ImagePath, null, -1f, null, PreferredNetwork.UseDefault, null, false, header))
				{
					while(!request.isDone)
					{
						yield return null;
					}

					if (request.Status == OBMELIO.Status.Success)
					{
						m_iconTexture = request.texture;
						if (m_iconTexture != null)
						{
							m_iconTexture.name = Name;
							// The PNG is written before Apply(false, true), because that call
							// makes the texture non-readable and EncodeToPNG would no longer work
							// on it.
							File.WriteAllBytes(FilePath, m_iconTexture.EncodeToPNG());
							m_iconTexture.Apply(false, true);
						}
					}
				}
			}

			IEnumerator LoadImageFromFile()
			{
				if (FileInfo.Exists)
				{
					using (var request = OBMELIO.RequestContents(FilePathUri, null, -1f, null, PreferredNetwork.UseDefault, null, false, null))
					{
						while(!request.isDone)
						{
							yield return null;
						}
						
						if (request.Status == OBMELIO.Status.Success)
						{
							// The disk copy is never re-encoded, so the non-readable texture is
							// enough here.
							m_iconTexture = request.textureNonReadable;
							if (m_iconTexture != null)
							{
								m_iconTexture.name = Name;
							}
						}
					}
				}
			}
		}

#region Operations
		/// <summary>
		/// Destroys every cached texture and empties the dictionary. If the processor is running,
		/// pending requests are dropped and their callbacks never run.
		/// </summary>
		public static void Clear()
		{
			foreach (KeyValuePair<string, Texture2D> pair in m_localImages)
			{
				if (pair.Value)
					UnityEngine.Object.Destroy(pair.Value);
			}
			m_localImages.Clear();

			if(m_queueProcessorRunning)
			{
				imageQueue.Clear();
				// The flag is reset so the next GetImage starts a fresh processor.
				m_queueProcessorRunning = false;
				Runnable.Stop("Helper.GetImages");
				Runnable.Stop("Helper.ProcessQueue");
			}
		}

		public static void DeleteCache()
		{
			// Reading CacheDirectory creates the folder first, so the recursive delete always
			// finds a directory to remove.
			Directory.Delete(CacheDirectory, true);
		}

		/// <summary>
		/// Keeps only entries whose key matches some category or item imagePath; every other entry
		/// is removed and its texture destroyed.
		/// </summary>
		public static void CullUnusedImages(List<ItemCategory> a_categories, List<Item> a_items)
		{
			List<string> referencedImagePaths = new List<string>();
			referencedImagePaths.AddRange(a_categories.Select(c => c.imagePath));
			referencedImagePaths.AddRange(a_items.Select(i => i.imagePath));
			
			// The dictionary is iterated over a ToList snapshot, because removing from it while
			// enumerating it directly would throw.
			foreach(KeyValuePair<string, Texture2D> pair in m_localImages.ToList())
			{
				if(!referencedImagePaths.Contains(pair.Key))
				{
					m_localImages.Remove(pair.Key);
					if(pair.Value)
						UnityEngine.Object.Destroy(pair.Value);
				}
			}
		}
#endregion

#region Internals
		static Queue<ImageData> imageQueue = new Queue<ImageData>();
		static bool m_queueProcessorRunning = false;

		/// <summary>
		/// Recreates the folder on every read, so callers get an existing directory even after
		/// DeleteCache.
		/// </summary>
		public static string CacheDirectory
		{
			get
			{
				string directory = Path.Combine(OS.GetStableFilesDirectory(), "ImageCache");
				DirectoryInfo info = new DirectoryInfo(directory);
				if (!info.Exists)
				{
					info.Create();
				}
				return directory;
			}
		}

		/// <summary>
		/// The callback is never called from here; it runs later from the queue coroutine.
		/// </summary>
		public static void GetImage(string a_name, string a_imagePath, bool a_preferLocalAsset, Action<Texture2D> a_callback)
		{
			ImageData data = new ImageData(a_name, a_imagePath, a_preferLocalAsset, a_callback);
			imageQueue.Enqueue(data);
			
			if(!m_queueProcessorRunning)
			{
				// This name is the one Clear stops.
				Runnable.Run(ProcessQueue(), "Helper.ProcessQueue");
			}
		}

		private static IEnumerator ProcessQueue()
		{
			// If a processor is already draining the queue, this one exits at once, so requests
			// stay strictly sequential.
			if(m_queueProcessorRunning)
			{
				yield break;
			}

			m_queueProcessorRunning = true;
			while(imageQueue.Count > 0)
			{
				ImageData data = imageQueue.Dequeue();

				// Stepping the request's iterator by hand and re-yielding each value runs requests
				// one after another inside this single coroutine.
				var iter = data.LoadImageFromCacheOrDownload();
				while(iter.MoveNext())
				{
					yield return iter.Current;
				}
			}

			m_queueProcessorRunning = false;
		}

		/// <summary>
		/// The cache takes ownership of a_image. Storing a different texture under an existing key
		/// destroys the old one, while storing the same texture again changes nothing.
		/// </summary>
		public static void SetImage(string a_imagePath, Texture2D a_image)
		{
			Texture2D old;
			if (m_localImages.TryGetValue(a_imagePath, out old))
			{
				// if the image is the same then it is 
				// already kept up to date so just return.
				if(a_image == old) 
					return;
				
				// we already have this key but with a new value 
				// so we need to destroy the asset that will not 
				// be used.
				if(old)
					UnityEngine.Object.Destroy(old);
			}

			m_localImages[a_imagePath] = a_image;
		}

		/// <summary>
		/// Only drops the entry and does not destroy the texture; the item's or category's
		/// ClearImage destroys its own icon.
		/// </summary>
		public static void RemoveFromCache(string a_imagePath)
		{
			if (!string.IsNullOrEmpty(a_imagePath))
			{
				m_localImages.Remove(a_imagePath);
			}
		}
#endregion
	}
}
