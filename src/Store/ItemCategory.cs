/*
 * A store category model read from JSON: it holds the SKUs it groups, a display title and an icon.
 * Icon loading works as in Item: a static map of waiting callbacks per category shares one
 * ImageCache request, and that request's cache file name starts with "category_" plus name.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Platform.Logging;
using Platform;
using UnityEngine;

namespace Store
{
	[JsonObject]
	public class ItemCategory
	{
		public ItemCategory() {}

		public string name { get; set; }
		public string displayName { get; set; }

		public string title { get{ return displayName; } }

		[JsonIgnore]
		public Texture2D icon { get; protected set; }

		public string imagePath { get; set; }

		[JsonIgnore]
		public bool preferLocalIcon { get; set; }

		[JsonIgnore]
		public bool containsBanner { get; set; }

		public int position { get; set; }
		public List<string> skus { get; set; }
		public List<string> tags { get; set; }

		/// <summary>
		/// Categories with a load in flight, mapped to their waiting callbacks; keys compare by
		/// reference, and the map is null when nothing is pending.
		/// </summary>
		private static Dictionary<ItemCategory, List<Action<Texture2D>>> sm_callbacks = null;
		public void LoadImage(Action<Texture2D> a_callback = null)
		{
			if (sm_callbacks == null)
			{
				sm_callbacks = new Dictionary<ItemCategory, List<Action<Texture2D>>>();
			}

			List<Action<Texture2D>> callbackList;
			if (sm_callbacks.TryGetValue(this, out callbackList))
			{
				if (a_callback != null)
				{
					callbackList.Add(a_callback);
				}
			}
			else
			{
				sm_callbacks.Add(this, new List<Action<Texture2D>>() { a_callback });
				// The "category_" prefix keeps category files apart from item files in the same
				// cache folder.
				ImageCache.GetImage("category_" + name, imagePath, this.preferLocalIcon, 
				(image) =>
				{
				    UpdateImage(image);
				    preferLocalIcon = true;
				    List<Action<Texture2D>> waiting;
				    sm_callbacks.TryGetValue(this, out waiting);
				    // The entry is removed before the callbacks run, so a callback can start a
				    // fresh load.
				    sm_callbacks.Remove(this);
				    if (sm_callbacks.Count == 0)
				    {
				        sm_callbacks = null;
				    }
				    if (waiting != null)
				    {
				        foreach (var cb in waiting)
				        {
				            if (cb != null)
				            {
				                cb(image);
				            }
				        }
				    }
				});
			}
		}

		public void CancelLoadImage(Action<Texture2D> a_callback)
		{
			if (sm_callbacks == null)
				return;

			List<Action<Texture2D>> callbacks;
			if (sm_callbacks.TryGetValue(this, out callbacks))
			{
				callbacks.Remove(a_callback);
			}
		}

		/// <summary>
		/// A null argument clears the icon; a different texture replaces and destroys the old one.
		/// </summary>
		public void UpdateImage(Texture2D a_updatedImage)
		{
			if(icon == a_updatedImage) 
				return;

			ClearImage();

			icon = a_updatedImage;

			if (icon)
			{
				ImageCache.SetImage(imagePath, icon);
			}
		}

		public void ClearImage()
		{
			if (icon)
				UnityEngine.Object.Destroy(icon);
			ImageCache.RemoveFromCache(imagePath);
			icon = null;
		}
	}
}
