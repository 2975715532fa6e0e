/*
 * Builds the game's currency table from the Currencies text resource and serves it through static
 * accessors backed by one Singleton<Exchange> instance. The constructor reads the game ID, then
 * creates one Currency per following line, numbering currencies per tender type, and
 * AddRealCurrency adds Real currencies keyed by their code on demand. Start runs a coroutine that
 * waits for Ledger.Start before setting IsInitialized; Stop stops the Ledger, clears the flag and
 * passes the instance to Singleton<Exchange>.DestroyInstance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


namespace Accounting
{
	internal class RealCurrency : Currency
	{
		public RealCurrency( string a_code ) : base( Currency.TenderType.Real, 0, string.Empty, 0 )
		{
			m_id = a_code;
		}

		public void Add( decimal a_value, PurchaseInfo a_purchaseInfo)
		{
		}

		public void Subtract(decimal a_value, PurchaseInfo a_purchaseInfo)
		{
		}
	}

	public class Exchange : IETLGenerator
	{
		private static char[] DELIM = new char[] { ':' };
		public static string gameID = "UNKNOWN";

		private Dictionary< string, Currency > m_currencies = new Dictionary< string, Currency >();
		/// <summary>
		/// Per-type counters indexed by the TenderType ordinal, one slot each for Basic through
		/// Resource.
		/// </summary>
		private int[] m_currencyCount = new int[4];

		static private Exchange Instance { get { return Singleton<Exchange>.Instance(); } }

		private bool m_initialized;
		static public bool IsInitialized { get { return Instance.m_initialized; } }

		public Exchange()
		{
			// load up the default currencies from file
			TextAsset asset = Resources.Load<TextAsset>("Currencies");
			if ( asset != null )
			{
				MemoryStream stream = new MemoryStream(asset.bytes);
				if (stream != null)
				{
					StreamReader reader = new StreamReader(stream);

					// first line is gameID
					if (!reader.EndOfStream)
					{
						// Read before any currency is created because the Currency constructor
						// builds IDs from gameID.
						gameID = reader.ReadLine();
					}

					while (!reader.EndOfStream)
					{
						string line = reader.ReadLine();
						// Each line is Type:Name:Amount split into at most three parts, so
						// "Premium:Gems:100" gives type Premium, name Gems and default 100; extra
						// colons stay in the amount part, which then fails to parse and becomes 0.
						string[] words = line.Split(DELIM, 3);

						// Enum.Parse is case-sensitive here and throws on an unknown or empty type
						// name, which aborts the constructor.
						Currency.TenderType type = (Currency.TenderType)Enum.Parse(typeof(Currency.TenderType), words[0]);
						decimal defaultAmount = 0;
						if ((words.Length > 2 ) && (!decimal.TryParse(words[2], out defaultAmount)))
						{
							defaultAmount = 0;
						}

						CreateCurrency(type, words.Length > 1 ? words[1] : string.Empty, defaultAmount);
                   }
					reader.Close();
					stream.Close();
				}
			}
		}

		public static void Start()
		{
			Runnable.Run( Instance.StartInternal(), "ExchangeInit" );
		}

		public static void Stop()
		{
			Instance.StopInternal();
		}

		IEnumerator StartInternal()
		{
			// A second Start after initialization has finished does nothing.
			if ( !m_initialized )
			{
				yield return Runnable.Run( Ledger.Start(), "ExchangeInit" );

				m_initialized = true;
			}
			yield break;
		}

		void StopInternal()
		{
			Singleton<Exchange>.OnApplicationQuit();

			Ledger.Stop();
			m_initialized = false;

			Singleton< Exchange >.DestroyInstance( this );
		}

		//
		// currency creation/management
		//
		string CreateCurrency(Currency.TenderType a_type, string a_name, decimal a_defaultAmount)
		{
			// Pre-increment makes indexes start at 1 per type, so the second Premium line gets
			// index 2.
			int count = ++m_currencyCount[(int)a_type];
			Currency currency = new Currency(a_type, count, a_name, a_defaultAmount);
			m_currencies.Add(currency.ID, currency);
			return currency.ID;
		}

		public static Currency GetCurrency(string a_id)
		{
			Currency currency = null;
			Instance.m_currencies.TryGetValue(a_id, out currency);
			return currency;
		}

		public static List<Currency> GetCurrencyList()
		{
			return Instance.m_currencies.Values.ToList<Currency>();
		}

		public List<object> GetETLObjects()
		{
			List<object> l_objects = new List<object>();
			foreach (Currency l_currency in GetCurrencyList())
			{
				l_objects.Add( l_currency );
			}
			return l_objects;
		}

		public static Currency AddRealCurrency( string a_currencyCode )
		{
			Currency currency = null;
			// An existing entry under this code is returned as is, so repeated calls share one
			// object.
			if ( !Instance.m_currencies.TryGetValue(a_currencyCode, out currency) )
			{
				currency = new RealCurrency( a_currencyCode );
				Instance.m_currencies.Add( currency.ID, currency );
			}
			return currency;
		}
	}
}
