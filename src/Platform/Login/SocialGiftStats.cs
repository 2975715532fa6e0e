/*
 * Holds gift counters and quantities read from a JSON object, with value equality over all six
 * fields. The setters are private and the struct is copied on assignment. Changes therefore go
 * through the static Modify methods, which return an adjusted copy that callers must keep.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Platform.Login
{
	public struct SocialGiftStats : IEquatable<SocialGiftStats>
	{
		public int MaxQuantityReceived { get; private set; }
		public int MaxQuantitySent { get; private set; }
		public int NumReceived { get; private set; }
		public int NumSent { get; private set; }
		public int QuantityReceived { get; private set; }
		public int QuantitySent { get; private set; }

		public static SocialGiftStats CreateFromJSON(JObject a_json)
		{
			// Each property comes from one JSON key. The initializer can use the private setters
			// because it runs inside the struct.
			return new SocialGiftStats()
			{
				NumReceived = a_json.Value<int>("receivedCount"),
				NumSent = a_json.Value<int>("sentCount"),
				MaxQuantityReceived = a_json.Value<int>("maxReceivedQuantity"),
				MaxQuantitySent = a_json.Value<int>("maxSentQuantity"),
				QuantitySent = a_json.Value<int>("sentQuantity"),
				QuantityReceived = a_json.Value<int>("receivedQuantity")
			};
		}

		public override bool Equals(object obj)
		{
			return obj is SocialGiftStats && Equals((SocialGiftStats)obj);
		}

		public bool Equals(SocialGiftStats a_other)
		{
			if (MaxQuantityReceived != a_other.MaxQuantityReceived)
				return false;

			if (MaxQuantitySent != a_other.MaxQuantitySent)
				return false;

			if (NumReceived != a_other.NumReceived)
				return false;

			if (NumSent != a_other.NumSent)
				return false;

			if (QuantityReceived != a_other.QuantityReceived)
				return false;

			if (QuantitySent != a_other.QuantitySent)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			// XOR of all six fields. Stats that hold the same numbers in different fields collide.
			return MaxQuantityReceived ^ MaxQuantitySent ^ NumReceived ^ NumSent ^ QuantityReceived ^ QuantitySent;
		}

		public static SocialGiftStats ModifyQuantityReceived(SocialGiftStats a_giftStats, int a_byAmount)
		{
			// The struct is copied here, so the caller's value stays unchanged until it stores the
			// returned one.
			SocialGiftStats stats = a_giftStats;
			stats.QuantityReceived += a_byAmount;
			// Clamps at zero below and at MaxQuantityReceived above, and a maximum of zero or less
			// means no upper limit. For example, with received 8 and max 10, adding 5 gives 10 and
			// adding -20 gives 0.
			if (stats.QuantityReceived < 0)
				stats.QuantityReceived = 0;
			else if (stats.MaxQuantityReceived > 0 && stats.QuantityReceived > stats.MaxQuantityReceived)
				stats.QuantityReceived = stats.MaxQuantityReceived;

			return stats;
		}

		public static SocialGiftStats ModifyNumSent(SocialGiftStats a_giftStats, int a_byAmount)
		{
			SocialGiftStats stats = a_giftStats;
			// Only the lower bound of zero is kept; NumSent has no upper limit.
			stats.NumSent += a_byAmount;
			if (stats.NumSent < 0)
				stats.NumSent = 0;

			return stats;
		}

		public static bool operator ==(SocialGiftStats a_lhs, SocialGiftStats a_rhs)
		{
			return a_lhs.Equals(a_rhs);
		}

		public static bool operator !=(SocialGiftStats a_lhs, SocialGiftStats a_rhs)
		{
			return !a_lhs.Equals(a_rhs);
		}
	}
}
