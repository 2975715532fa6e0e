/*
 * Holds one gift as a name, SKU and quantity, either parsed from JSON or built directly, and
 * passes it to a single shared collector delegate when it is collected. SetCollector must run
 * before Collect for anything to happen. If no collector is set, collecting does nothing. Equality
 * compares runtime type, quantity, name and SKU, and the == and != operators route through it, so
 * they agree with Equals.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Platform.Login
{
	public class SocialGift : IEquatable<SocialGift>
	{
		public delegate void Collector(SocialGift a_gift);

		private int m_quantity;
		private string m_name;
		private string m_sku;

		/// <summary>
		/// Shared by all gifts. SetCollector replaces it rather than adding to it, so only the last
		/// collector set receives gifts.
		/// </summary>
		private static Collector CollectGift;

		public SocialGift(string a_name, string a_sku, int a_quantity = 1)
		{
			m_name = a_name;
			m_sku = a_sku;
			m_quantity = a_quantity;
		}

		public SocialGift(string a_sku, int a_quantity = 1) : this(null, a_sku, a_quantity) { }

		public int Quantity
		{
			get { return m_quantity; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public string SKU
		{
			get { return m_sku; }
		}

		public void Collect()
		{
			Collect(this);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SocialGift);
		}

		public bool Equals(SocialGift a_other)
		{
			if (ReferenceEquals(a_other, null))
				return false;

			if (ReferenceEquals(this, a_other))
				return true;

			if (GetType() != a_other.GetType())
				return false;

			if (Quantity != a_other.Quantity)
				return false;

			if (Name != a_other.Name)
				return false;

			if (SKU != a_other.SKU)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			// XOR of both string hashes and the quantity, so equal gifts hash alike. Swapping name
			// and SKU gives the same hash.
			return ((Name != null) ? Name.GetHashCode() : 0) ^ ((SKU != null) ? SKU.GetHashCode() : 0) ^ Quantity;
		}

		public static void Collect(SocialGift a_gift)
		{
			if (CollectGift != null)
				CollectGift(a_gift);
		}

		public static SocialGift CreateFromJSON(JToken a_json)
		{
			string name = a_json.Value<string>("giftName");
			string sku = a_json.Value<string>("sku");
			int quantity = a_json.Value<int>("quantity");
			// A missing or empty name or SKU, or a quantity of zero or less, yields null rather
			// than a partial gift. For example, quantity 0 returns null.
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(sku) || quantity <= 0)
				return null;

			return new SocialGift(name, sku, quantity);
		}

		public static void SetCollector(Collector a_collector)
		{
			CollectGift = a_collector;
		}

		public static bool operator ==(SocialGift a_lhs, SocialGift a_rhs)
		{
			// Two nulls are equal, and a null left side is unequal to any gift.
			if (ReferenceEquals(a_lhs, null))
				return ReferenceEquals(a_rhs, null);

			return a_lhs.Equals(a_rhs);
		}

		public static bool operator !=(SocialGift a_lhs, SocialGift a_rhs)
		{
			return !(a_lhs == a_rhs);
		}
	}
}
