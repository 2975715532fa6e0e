/*
 * JSON converters that map server strings to currency tender types and purchase types, plus a
 * plain record of SKU, price text, currency code and type. Matching is case-insensitive through
 * ToLower. Unrecognized strings become Unknown, and non-string tokens become null.
 */
using System;
using Newtonsoft.Json;
using Platform.Logging;

namespace Store
{
	class WebToTenderType : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(Accounting.Currency.TenderType).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.String)
			{
				string webTenderType = (reader.Value as string);

				// Example: "Premium" becomes "premium" and maps to TenderType.Premium.
				webTenderType = webTenderType.ToLower();
				switch (webTenderType)
				{
					case "basic":
						return Accounting.Currency.TenderType.Basic;
					case "premium":
						return Accounting.Currency.TenderType.Premium;
					case "real":
						return Accounting.Currency.TenderType.Real;
					case "resource":
						return Accounting.Currency.TenderType.Resource;
					default:
						break;
				}
			}
			else
			{
				// A number or JSON null token returns null instead of Unknown.
				return null;
			}

			return Accounting.Currency.TenderType.Unknown;
		}

		/// <summary>
		/// This converter only reads; writing produces no output.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
		}
	}

	class WebToPurchaseType : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(Accounting.PurchaseType).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.String)
			{
				string webPurchaseType = (reader.Value as string);

				webPurchaseType = webPurchaseType.ToLower();
				switch (webPurchaseType)
				{
					case "consumable":
						return Accounting.PurchaseType.Consumable;
					case "resource":
						return Accounting.PurchaseType.Resource;
					case "entitlement":
						// The server calls durable purchases "entitlement"; WriteJson maps Durable
						// back to that same word, so values round-trip.
						return Accounting.PurchaseType.Durable;
					case "subscription":
						return Accounting.PurchaseType.Subscription;
					default:
						break;
				}
			}
			else
			{
				return null;
			}
			
			return Accounting.PurchaseType.Unknown;
		}

		/// <summary>
		/// Unknown and any unlisted value are written as "unknown", which ReadJson reads back as
		/// Unknown.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			switch((Accounting.PurchaseType)value)
			{
			case Accounting.PurchaseType.Consumable: 
				writer.WriteValue("consumable"); break;
			case Accounting.PurchaseType.Resource: 
				writer.WriteValue("resource"); break;
			case Accounting.PurchaseType.Durable: 
				writer.WriteValue("entitlement"); break;
			case Accounting.PurchaseType.Subscription: 
				writer.WriteValue("subscription"); break;
			default: 
				writer.WriteValue("unknown"); break;
			}
		}
	}

	class StoreData
	{
		public StoreData()
		{
		}

		public string sku { get; set; }
		public string price { get; set; }
		public string currencyCode { get; set; }
		public Accounting.PurchaseType type { get; set; }
	}
}
