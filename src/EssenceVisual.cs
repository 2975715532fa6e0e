/*
 * Collectible essence: the appear sound plays on Init. Once the base collect succeeds, Collect
 * shows a pooled numeric display, credits the essence to GameClient, shows a banner and plays the
 * burst sound.
 */
using Platform.Logging;
using UnityEngine;

public class EssenceVisual : CollectibleVisual
{
	private const string m_essenceAppearSound = "Essence_Appear";
	private const string m_essenceCollectSound = "Essence_Burst";

	public GameObject m_essenceNumericDisplay;
	
	[SerializeField]
	private bool m_essenceTextAnimation;

	public override void Init(BigInteger a_amount, Vector3? a_target = default(Vector3?), bool a_hiddenObjectSound = false)
	{
		base.Init(a_amount, a_target);
		Game.PlaySoundAt(gameObject, m_essenceAppearSound);
	}

	/// <summary>
	/// Everything past the base check runs only when the base class accepts the collect. Its false
	/// result is passed straight back.
	/// </summary>
	protected override bool Collect(int a_alreadyCollected, bool a_gameEnding = false)
	{
		if (!base.Collect(a_alreadyCollected, a_gameEnding))
		{
			return false;
		}

		if (m_essenceNumericDisplay)
		{
			Vector3 dnehPosition = gameObject.transform.position;

			GameObject dnehObject = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_essenceNumericDisplay, null, dnehPosition);

			NumericDisplay dnehScript = dnehObject.GetComponent<NumericDisplay>();

			if (dnehScript)
			{
				dnehScript.Init(CollectAmount, m_essenceTextAnimation);

				// The numeric display returns to the pool after its own display duration.
				new TimedReturnObject(dnehObject, dnehScript.duration);
			}
		}

		if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
		{
			// GameClient and ItemBannerManager are each checked for an instance first, so a
			// missing one skips only its own step.
			Platform.Utility.MonoSingleton<GameClient>.Instance.AddEssence(CollectAmount, GameClient.CreatePurchaseInfo());
		}

		if (Platform.Utility.MonoSingleton<ItemBannerManager>.HasInstance)
		{
			Platform.Utility.MonoSingleton<ItemBannerManager>.Instance.ShowEssence(CollectAmount);
		}

		Game.PlaySoundByName(m_essenceCollectSound);
		return true;
	}
}
