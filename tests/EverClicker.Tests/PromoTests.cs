/*
 * Initializes the promo manager with the game's cross-promo config, checks which promo it reports
 * active and runs two frames, then removes the manager, its cached promo data and, if this test
 * made it, the asset factory.
 */
using Platform.CrossPromo;
using Platform.Utility;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class PromoTests
	{
		/// <summary>The cross-promo config the game starts the promo manager with (Game.CROSS_PROMO_TID).</summary>
		private const int CROSS_PROMO_TID = 190230679;

		[Fact]
		public void TheShippedCrossPromoIsFoundActiveOnceInitialized()
		{
			// Only an asset factory created during this test is destroyed afterwards; one that
			// already existed is left in place.
			bool ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;
			try
			{
				Assert.True(MonoSingleton<PromoManager>.Instance.Initialize(CROSS_PROMO_TID));
				Assert.Equal("EverClickerPromo", MonoSingleton<PromoManager>.Instance.GetActivePromo());
				GameRig.RunFrames(2);
			}
			finally
			{
				Object.DestroyImmediate(MonoSingleton<PromoManager>.Instance.gameObject);
				JsonCache<PromoPersistenceData>.Delete("PromoData", LoginIDs.CID);
				if (ownsAssetFactory)
				{
					AssetFactory factory = AssetFactory.Instance();
					Singleton<AssetFactory>.DestroyInstance(factory);
					Object.DestroyImmediate(factory.gameObject);
				}
			}
		}
	}
}
