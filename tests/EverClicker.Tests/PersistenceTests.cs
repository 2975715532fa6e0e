using System.IO;
using Platform.Utility;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// Saving and loading the player's data as the game does once logged in (Game.OnLoadPersist:
	/// PersistenceManager.StartPersistence, objects through GetObject and SaveObject, a flush after
	/// a purchase). The login is the start's, against the server stand-in, which keeps the saved
	/// objects of the account.
	/// </summary>
	public class PersistenceTests
	{
		internal static PersistenceManager StartPersistence()
		{
			PersistenceManager persistence = Singleton<PersistenceManager>.Instance();
			bool ready = false;
			persistence.OnReady += () => ready = true;
			// As Game.OnLoadPersist: an automatic login starts persistence forced.
			persistence.StartPersistence(GameClient.LoginData.m_auto);
			GameRig.RunUntil(() => ready);
			return persistence;
		}

		/// <summary>The inventory's data with item 42 (3 of it), saved.</summary>
		private static InventoryManager.PersistedData SaveAnItem(PersistenceManager a_persistence)
		{
			InventoryManager.PersistedData saved = a_persistence.GetObject<InventoryManager.PersistedData>();
			saved.m_items.Add(new InventoryManager.PersistedItem(42, 3));
			a_persistence.SaveObject(saved);
			return saved;
		}

		/// <summary>The next start on the same device: new managers, on the files left there.</summary>
		private static PersistenceManager StartAgain(PersistenceManager a_persistence)
		{
			UnityEngine.Object.DestroyImmediate(PersistClient.Instance().gameObject);
			Singleton<PersistenceManager>.DestroyInstance(a_persistence);
			return StartPersistence();
		}

		[Fact]
		public void ThePlayersSavedDataComesBackFromTheServerWhenTheGameStartsNextOnAnEmptyDevice()
		{
			StartTests.LoggedIn(a_folder =>
			{
				PersistenceManager persistence = StartPersistence();
				InventoryManager.PersistedData saved = SaveAnItem(persistence);
				persistence.Flush();
				GameRig.RunUntil(() => !persistence.IsFlushingData);

				// The next start: new managers, on a device whose files are gone.
				PersistClient.Instance().DeleteAllLocalObjects();
				persistence = StartAgain(persistence);

				InventoryManager.PersistedData loaded = persistence.GetObject<InventoryManager.PersistedData>(null, false);
				Assert.NotSame(saved, loaded);
				InventoryManager.PersistedItem item = Assert.Single(loaded.m_items);
				Assert.Equal(42u, item.m_itemID);
				Assert.Equal(3, item.m_quantity);
			});
		}

		[Fact]
		public void ASavedFileNamingATypeThatIsNotTheGamesIsNotLoadedWhileTheGamesOwnDataIs()
		{
			StartTests.LoggedIn(a_folder =>
			{
				PersistenceManager persistence = StartPersistence();
				SaveAnItem(persistence);
				persistence.SaveObject(new PersistenceManager.DataStub(), "Other");

				// The other object's file, on the device, names a type of the runtime in place of the game's.
				string file = new PersistSerializer(false, false).GetFullPath(LoginIDs.PID + "-0-Other");
				File.WriteAllText(file, File.ReadAllText(file).Replace("PersistenceManager+DataStub, Assembly-CSharp", "System.Text.StringBuilder, System.Private.CoreLib"));

				// The next start on the same device.
				persistence = StartAgain(persistence);

				Assert.Null(PersistClient.Instance().GetObject("Other"));
				InventoryManager.PersistedItem item = Assert.Single(persistence.GetObject<InventoryManager.PersistedData>(null, false).m_items);
				Assert.Equal(42u, item.m_itemID);
			});
		}

		[Fact]
		public void AFlushEndsOnceTheServerHasTakenTheData()
		{
			StartTests.LoggedIn(a_folder =>
			{
				PersistenceManager persistence = StartPersistence();
				persistence.SaveObject(persistence.GetObject<InventoryManager.PersistedData>());

				// As after a purchase (ItemPurchasePopup.WriteToPersistence); logging off waits for it.
				persistence.Flush();
				Assert.True(persistence.IsFlushingData);
				GameRig.RunUntil(() => !persistence.IsFlushingData);
				Assert.Contains(typeof(InventoryManager.PersistedData).FullName, System.Text.RegularExpressions.Regex.Unescape(File.ReadAllText(Path.Combine(a_folder, "persist.json"))));
			});
		}
	}
}
