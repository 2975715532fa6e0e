/*
 * A store item model read from JSON, with localized price parsing and icon loading. LoadImage
 * merges overlapping requests for one item through a static callback map, so a single ImageCache
 * request serves every waiting caller. UpdateImage and ClearImage keep the icon and its ImageCache
 * entry in step. availability reports NotAvailable whenever purchasable is 0.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Platform.Logging;
using UnityEngine;

namespace Store
{
	[JsonObject]
	public class Item
	{
		/// <summary>
		/// Gives fields missing from the JSON empty or neutral values instead of null; tags is not
		/// set here and stays null unless supplied.
		/// </summary>
		public Item()
		{
			title = String.Empty;
			description = String.Empty;
			imagePath = String.Empty;
			position = 0;
			banner = String.Empty;
			sku = String.Empty;
			cost = 0;
			sale = 0;
			currency = Accounting.Currency.TenderType.Unknown;
			currencyType = String.Empty;
			products = new List<Product>();
			type = Accounting.PurchaseType.Unknown;
			availability = Availability.NotAvailable;
			expireTime = String.Empty;
			offer = false;
			publicRelId = String.Empty;
			// Defaults to 1 so availability is not forced to NotAvailable.
			purchasable = 1;
		}

		public enum Availability
		{
			Available,
			NotAvailable,
			Pending
		}

		public string title { get; set; }
		public string description { get; set; }

		[JsonProperty( PropertyName = "image" )]
		public string imagePath { get; set; }

		[JsonIgnore]
		public Texture2D icon { get; protected set; }


		[JsonIgnore]
		public bool preferLocalIcon { get; set; }

		public int position { get; set; }
		public string banner { get; set; }
		public string sku { get; set; }
		public decimal cost { get; set; }
		public decimal sale { get; set; }
		public Accounting.Currency.TenderType currency { get; set; }
		public string currencyType { get; set; }
		public List<Product> products { get; set; }
		public List<string> tags { get; set; }
		public Accounting.PurchaseType type { get; set; }

		[JsonIgnore]
		private Availability availability_impl;
		[JsonIgnore]
		public Availability availability
		{
			get
			{
				// Example: stored Available with purchasable 0 reads as NotAvailable, while
				// Pending and NotAvailable pass through unchanged.
				if (availability_impl == Store.Item.Availability.Available && purchasable == 0)
				{
					return Availability.NotAvailable;
				}
				return availability_impl;
			}
			set { availability_impl = value; }
		}

		[JsonIgnore]
		public bool missingFromVendor { get; set; }

		[JsonIgnore]
		public IReceipt pendingReceipt { get; set; }

		public string expireTime { get; set; }
		public Boolean offer { get; set; }
		public string publicRelId { get; set; }
		public int purchasable { get; set; }

		/// <summary>
		/// Items with an image load in flight, mapped to their waiting callbacks. Item does not
		/// override Equals, so keys compare by reference. The map is set to null whenever no load
		/// is pending.
		/// </summary>
		private static Dictionary<Item, List<Action<Texture2D>>> sm_callbacks = null;
		
		/// <summary>
		/// The parsed value goes to cost and the original text to costStr for display.
		/// </summary>
		public void SetCost(string a_cost)
		{
			cost = Item.LocalizedCostToDecimal(a_cost);
			costStr = a_cost;
		}
		public void SetSale(string a_sale)
		{
			sale = Item.LocalizedCostToDecimal(a_sale);
			saleStr = a_sale;
		}

		/// <summary>
		/// The first call for an item stores its callback (even null) and starts one ImageCache
		/// request under "item_" plus sku. Calls made before that request finishes only add their
		/// non-null callbacks to the waiting list.
		/// </summary>
		public void LoadImage(Action<Texture2D> a_callback = null)
		{
			if (sm_callbacks == null)
			{
				sm_callbacks = new Dictionary<Item, List<Action<Texture2D>>>();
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
				ImageCache.GetImage("item_" + sku, imagePath, this.preferLocalIcon, 
				(image) =>
				{
				    UpdateImage(image);
				    // After any load finishes, later loads skip the web and read the disk copy.
				    preferLocalIcon = true;
				    List<Action<Texture2D>> waiting;
				    sm_callbacks.TryGetValue(this, out waiting);
				    // The entry is removed before the callbacks run, so a callback that calls
				    // LoadImage again starts a new request instead of joining the finished one.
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

		/// <summary>
		/// Only stops a_callback from being called; the load still finishes and the icon is still
		/// updated.
		/// </summary>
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
		/// A null argument clears the icon. A different texture destroys the old icon, drops its
		/// cache entry, then registers the new one under imagePath.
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

		[JsonIgnore]
		public string costStr { get; private set; }

		[JsonIgnore]
		public string saleStr { get; private set; }

		public override string ToString()
		{
			return string.Format("[SKU: {0}][Cost: {1}][Sale: {2}][Currency: {3}][Availability: {4}]", 
			                     sku, cost, sale, currency, availability);
		}

		/// <summary>
		/// Group 1 takes any leading symbol, group 2 the digits with grouping or decimal
		/// separators, and group 3 any trailing symbol.
		/// </summary>
		private static Regex sm_pricePattern = new Regex(@"([^0-9., '·\u2009\u00A0˙]*\s*)([0-9., '·\u2009\u00A0˙]+)(\s*[^0-9., '·\u2009\u00A0˙]*)", RegexOptions.Compiled);
		private static readonly char[] NUMERIC_SEPARATORS = new[] { ',', '.', ' ', '\'', '·', '\u2009', '\u00A0', '˙' };

		/// <summary>
		/// Example: "$1,234.56" gives group 2 "1,234.56", split into "1", "234", "56". The cent is
		/// "56", the joined digits are "123456", and dropping two gives "1234", so the result is
		/// 1234.56. For "1.234" the last part has three digits, so it is read as 1234. Parse
		/// failures are logged and return 0.
		/// </summary>
		private static decimal LocalizedCostToDecimal(string a_localizedCost)
		{
			decimal convertedCost = 0;
			if (!string.IsNullOrEmpty(a_localizedCost))
			{
				var match = sm_pricePattern.Match(a_localizedCost);
				if (match.Success)
				{
					string cent = "0";
					// Trimming separators first stops a trailing space or dot from leaving an
					// empty last part.
					string intString = match.Groups[2].Value.Trim(NUMERIC_SEPARATORS);
					string[] splitString = intString.Split(NUMERIC_SEPARATORS);

					if(splitString.Length > 1)
					{
						cent = splitString[splitString.Length - 1];
						intString = String.Join(string.Empty, splitString);
						
						if(cent.Length == 2)
						{
							intString = intString.Substring(0, intString.Length - cent.Length);
						}
						else
						{
							// Not valid cent so let's make cent 0.
							cent = "0";
						}
					}
					
					try
					{
						convertedCost = decimal.Parse(intString) + decimal.Parse(cent) / 100;
					}
					catch (Exception e)
					{
						Logger.LogError ("StoreKit", string.Format ("Failed to convert localized cost to decimal: {0}", e));
					}
				}
			}
			return convertedCost;
		}
	}
}
