/*
 * Collectible gem: the reveal sound plays on Init. Once the base collect succeeds, Collect shows a
 * pooled numeric display, credits the gems to GameClient and plays the earn sound, plus a
 * hidden-object sound when Init asked for it.
 */
using Platform.Logging;
using UnityEngine;

public class GemVisual : CollectibleVisual
{
	public GameObject m_gemNumericDisplay;
	public bool m_gemTextAnimation;

	private bool m_hiddenObjectSound;

	public override void Init(BigInteger a_amount, Vector3? a_target = default(Vector3?), bool a_hiddenObjectSound = false)
	{
		// Stored at Init so Collect can decide later whether to add the hidden-object sound.
		m_hiddenObjectSound = a_hiddenObjectSound;

		base.Init(a_amount, a_target);

		Game.PlaySoundByName("Gem_Reveal");
	}

	protected override bool Collect(int a_alreadyCollected, bool a_gameEnding = false)
	{
		if (!base.Collect(a_alreadyCollected, a_gameEnding))
		{
			return false;
		}

		if (m_gemNumericDisplay)
		{
			GameObject dnehObject = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_gemNumericDisplay, null, gameObject.transform.position);

			if (dnehObject)
			{
				NumericDisplay dnehScript = dnehObject.GetComponent<NumericDisplay>();

				// If the pooled object has no NumericDisplay, it still returns to the pool after
				// this 1 second default.
				float dnehDuration = 1.0f;
				if (dnehScript)
				{
					dnehScript.Init(CollectAmount, m_gemTextAnimation);
					dnehDuration = dnehScript.duration;
				}

				new TimedReturnObject(dnehObject, dnehDuration);
			}
		}

		if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.AddGems(CollectAmount, GameClient.CreatePurchaseInfo());
		}
		
		// The extra hidden-object sound plays before the usual earn sound.
		if(m_hiddenObjectSound)
		{
			Game.PlaySoundByName("HiddenObject_Gems");			
		}

		Game.PlaySoundByName("Gem_Earn");
		return true;
	}
}
