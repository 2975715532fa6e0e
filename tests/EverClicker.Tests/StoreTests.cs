using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Accounting;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The store as the game starts it (EverStoreManager.Start once persistence is loaded): the
	/// exchange with its shipped currencies (the Currencies resource: gems are KI-EVER-PREMIUM-1 and
	/// essence KI-EVER-RESOURCE-1), the ledger's SQLite file, the billing plug-in, the catalog from
	/// the store server and the shipped item factory asset (ItemFactory). The servers are the
	/// server stand-in; the store starts once per process, so its tests share it.
	/// </summary>
	public sealed class StoreFixture : IDisposable
	{
		public const string GEMS = "KI-EVER-PREMIUM-1";
		public const string ORE = "KI-EVER-RESOURCE-1";

		/// <summary>The store, ledger and login servers: the stand-in, with its catalog.</summary>
		public readonly SocialServer Server = new SocialServer();

		public readonly StandInServer.Account Account;

		public StoreFixture()
		{
			Account = Server.SignIn("Ada");

			Singleton<EverStoreManager>.Instance().Start();
			GameRig.RunUntil(() => Singleton<EverStoreManager>.Instance().IsReady() && Store.Manager.IsOpen && Store.Catalog.IsCatalogLoaded && Store.Catalog.GetItem("ore_pack") != null);
		}

		public static string LedgerFile { get { return OS.GetStableFilesDirectory(false) + "/Ledger.db"; } }

		public class LedgerRow
		{
			public string transRefNum { get; set; }
			public string currencyType { get; set; }
			public long amount { get; set; }
			public long balance { get; set; }
			public string reason { get; set; }
		}

		/// <summary>The rows the ledger keeps in its SQLite file.</summary>
		public static List<LedgerRow> LedgerRows()
		{
			using (SQLite.SQLiteConnection db = new SQLite.SQLiteConnection(LedgerFile, SQLite.SQLiteOpenFlags.ReadOnly))
			{
				return db.Query<LedgerRow>("SELECT * FROM ledger");
			}
		}

		public void Dispose()
		{
			Singleton<EverStoreManager>.Instance().Stop();
			Store.Catalog.Stop();
			Store.Purchasing.Stop();
			Leftovers.ReopenExchange();
			SocialServer.SignOut();
			Server.Dispose();
			Leftovers.ForgetPingAddress();
			File.Delete(LedgerFile);
			File.Delete(Path.Combine(OS.GetStableFilesDirectory(), "Catalog.json"));
		}
	}

	public class StoreTests : IClassFixture<StoreFixture>
	{
		private readonly StoreFixture m_store;

		public StoreTests(StoreFixture a_store)
		{
			m_store = a_store;
		}

		private static Currency Gems { get { return Exchange.GetCurrency(StoreFixture.GEMS); } }
		private static Currency Ore { get { return Exchange.GetCurrency(StoreFixture.ORE); } }

		/// <summary>Buys as the purchase popup does, and runs frames until the store answers.</summary>
		private static Store.Purchasing.Response Buy(string a_sku)
		{
			Store.Purchasing.Response response = null;
			Assert.Equal(EverStoreManager.CanPurchaseResults.OK, EverStoreManager.Purchase(a_sku, a_response => response = a_response));
			// Each purchase has the catalog fetched again (StoreScreen.OnPurchaseFinished).
			GameRig.RunUntil(() => response != null && Store.Catalog.IsCatalogLoaded);
			return response;
		}

		private static void SetGems(decimal a_balance)
		{
			Singleton<EverCurrencyManager>.Instance().GetCurrency(StoreFixture.GEMS).Set(EverCurrencySource.Convert(a_balance), new PurchaseInfo(Ledger.Reason.CSR));
		}

		[Fact]
		public void TheServerCatalogGivesEachItemItsPurchaseTypeAndTheBillingServiceOffersTheRealMoneyOnes()
		{
			Store.Item ore = Store.Catalog.GetItem("ore_pack");
			Store.Item gems = Store.Catalog.GetItem("gem_pack");

			Assert.Equal(PurchaseType.Consumable, ore.type);
			Assert.Equal(Currency.TenderType.Premium, ore.currency);
			Assert.Equal(10, Assert.Single(ore.products).quantity);
			// "entitlement" is the store server's word for a durable item.
			Assert.Equal(PurchaseType.Durable, gems.type);
			Assert.Equal(Currency.TenderType.Real, gems.currency);
			Assert.Equal(Store.Item.Availability.Available, gems.availability);
			Assert.False(gems.missingFromVendor);
			Assert.Equal(new[] { "Resources", "Gems" }, Store.Catalog.GetCategories().Select(a_category => a_category.name));
			Assert.Equal(new[] { "ore_pack", "ore_sale" }, Store.Catalog.GetAllItems("Resources").Select(a_item => a_item.sku));
		}

		[Fact]
		public void BuyingWithGemsChargesThePriceAndGrantsTheProductsIntoTheLedger()
		{
			SetGems(20);
			decimal ore = Ore.Balance;
			HashSet<string> earlier = new HashSet<string>(StoreFixture.LedgerRows().Select(a_row => a_row.transRefNum));

			Store.Purchasing.Response response = Buy("ore_pack");

			Assert.Equal(Store.Purchasing.State.Completed, response.State);
			Assert.Equal(Store.Purchasing.Result.Success, Store.Purchasing.EvaluatePurchase(response));
			Assert.Equal(15m, Gems.Balance);
			Assert.Equal(ore + 10, Ore.Balance);

			// Both sides of the purchase reach the ledger's SQLite file under one transaction.
			List<StoreFixture.LedgerRow> rows = null;
			GameRig.RunUntil(() => (rows = StoreFixture.LedgerRows().Where(a_row => a_row.reason == "Purchase" && !earlier.Contains(a_row.transRefNum)).ToList()).Count == 2);
			StoreFixture.LedgerRow paid = Assert.Single(rows, a_row => a_row.currencyType == StoreFixture.GEMS);
			StoreFixture.LedgerRow granted = Assert.Single(rows, a_row => a_row.currencyType == StoreFixture.ORE);
			Assert.Equal(-5, paid.amount);
			Assert.Equal(15, paid.balance);
			Assert.Equal(10, granted.amount);
			Assert.Equal(ore + 10, granted.balance);
			Assert.Equal(paid.transRefNum, granted.transRefNum);
			Assert.EndsWith("-GC", paid.transRefNum);
		}

		[Fact]
		public void AnItemOnSaleIsAffordableAtItsSalePriceAndNotBelowIt()
		{
			decimal ore = Ore.Balance;
			SetGems(3);
			Assert.Equal(EverStoreManager.CanPurchaseResults.CANNOT_AFFORD, EverStoreManager.Purchase("ore_sale"));
			Assert.Equal(3m, Gems.Balance);

			SetGems(5);
			Assert.Equal(Store.Purchasing.State.Completed, Buy("ore_sale").State);
			Assert.Equal(1m, Gems.Balance);
			Assert.Equal(ore + 20, Ore.Balance);
		}

		[Fact]
		public void ARealMoneyPurchaseIsAnsweredUnpaidByBillingAndGrantsNothing()
		{
			SetGems(7);

			Store.Purchasing.Response response = Buy("gem_pack");

			// The service check passed (the server answered its ping); billing then took no payment.
			Assert.Equal(Store.Purchasing.State.Store, response.State);
			Assert.Equal(1, response.ResponseCode);
			Assert.Equal(Store.Purchasing.Result.Failed, Store.Purchasing.EvaluatePurchase(response));
			Assert.Equal(7m, Gems.Balance);
			Assert.Empty(m_store.Server.Requests("store/verifyPurchase2"));
		}

		[Fact]
		public void LedgerEntriesLeaveTheSQLiteStoreOnceTheServerHasTakenThem()
		{
			Gems.Add(3, new PurchaseInfo(Ledger.Reason.Reward));
			GameRig.RunUntil(() => StoreFixture.LedgerRows().Any(a_row => a_row.reason == "Reward"));

			// An account the server does not know: the upload is refused and the entries stay.
			LoginIDs.SetAll("cid-unknown", "pid-unknown", "support-unknown");
			int uploads = m_store.Server.Requests("ledger/updateBalanceBatch").Count;
			Ledger.UploadLedger();
			GameRig.RunUntil(() => m_store.Server.Requests("ledger/updateBalanceBatch").Count == uploads + 1);
			Leftovers.Settle();
			GameRig.RunFrames(10);
			Assert.Contains(StoreFixture.LedgerRows(), a_row => a_row.reason == "Reward");

			LoginIDs.SetAll(m_store.Account.Cid, m_store.Account.Pid, m_store.Account.SupportId);
			Ledger.UploadLedger();
			GameRig.RunUntil(() => StoreFixture.LedgerRows().Count == 0);

			Assert.Contains("\"reason\":\"Reward\"", File.ReadAllText(Path.Combine(m_store.Server.Server.DataFolder, "ledger.jsonl")));
		}

		[Fact]
		public void AnEndedSaleItemFilledInWhileTheStoreListIsHiddenIsHiddenOnceTheListIsShown()
		{
			using (GameRig rig = new GameRig())
			{
				// StoreScreen.CategoryTabSelectedHandler fills a panel of its item list, here while
				// the list is hidden
				GameObject list = rig.Keep(new GameObject("Items"));
				list.SetActive(false);
				GameObject go = new GameObject("ShopItem");
				go.transform.SetParent(list.transform, false);
				ShopItemPanel panel = go.AddComponent<ShopItemPanel>();
				ShopItemPanel.PurchaseDisplayData cost = new ShopItemPanel.PurchaseDisplayData();
				GameRig.SetField(cost, "m_cost", go.AddComponent<UnityEngine.UI.Text>());
				GameRig.SetField(panel, "m_costDisplayData", cost);
				GameRig.SetField(panel, "m_saleDisplayData", new ShopItemPanel.PurchaseDisplayData());
				GameRig.SetField(panel, "m_banner", go.AddComponent<UnityEngine.UI.Image>());
				GameRig.SetField(panel, "m_itemName", go.AddComponent<UnityEngine.UI.Text>());
				GameRig.SetField(panel, "m_itemDescription", go.AddComponent<UnityEngine.UI.Text>());
				GameRig.SetField(panel, "m_buyButton", go.AddComponent<UnityEngine.UI.Button>());
				// its sale ended a second ago
				string ended = (Platform.TimeUtility.TimeUtils.EpochMillis() - 1000).ToString();
				panel.Init(new Store.Item { sku = "ore_flash", title = "Ore flash sale", cost = 5, currencyType = StoreFixture.GEMS, expireTime = ended }, Color.white);

				list.SetActive(true);
				GameRig.RunFrames(2);

				Assert.False(go.activeSelf);
				Assert.Contains("ore_flash", StoreScreen.ExpiredSaleItems);
				StoreScreen.ExpiredSaleItems.Remove("ore_flash");
			}
		}
	}
}
