using Platform.Utility;
using UnityEngine;

public class HiddenObjectVisual : MonoBehaviour, IClickCollect
{
	[SerializeField]
	private Collider m_Collider;

	private bool m_disposed = false;
	private bool m_inView = false;
	private GameObject m_IdleFx;
	private GameObject m_ClickFx;
	private GameObject m_MissedFX;

	/// <summary>
	/// Id to the timer that cleans up the hidden object visual after a set amount of time
	/// </summary>
	private string m_timerID;
	/// <summary>
	/// Fight position when the hidden object came into range so we can check if the hidden object has moved
	/// </summary>
	private long m_targetPos = -1L;

	/// <summary>
	/// Called when the player has clicked on this collectable
	/// </summary>
	/// <param name="a_alreadyCollected">The number that has already been collected this frame</param>
	public void CollectClicked(int a_alreadyCollected)
	{
		// because we will erase the game object after the player clicked
		// we need to be sure we can never collect it again
		if (!m_inView || m_disposed) 
		{
			return;
		}

		// Set before any effects or loot so a second click in the same frame returns early.
		m_disposed = true;
		m_ClickFx = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject ((int)MonoSingleton<GameClient>.Instance.ClientConstants.HiddenObjectsClickFx.GetComponent<TemplateID> ());

		if (m_ClickFx) 
		{
			Game.PlaySoundByName("HiddenObject_Success");
			m_ClickFx.SetActive (true);
			m_ClickFx.transform.position = transform.position;
			m_ClickFx.transform.SetParent (transform);
			// A default-constructed Quaternion is all zeros, not identity.
			m_ClickFx.transform.rotation = new Quaternion ();

			// so we can no longer see the collectable

			gameObject.GetComponent<MeshRenderer>().enabled = false;

			if(!string.IsNullOrEmpty(m_timerID))
			{
				Runnable.Cancel(m_timerID);
			}

			// The object is only scheduled for destruction when the click effect was obtained from
			// the pool.
			m_timerID = GameUtils.AddTimer(Destroy, "HOV:Destroy", MonoSingleton<GameClient>.Instance.ClientConstants.m_HiddenObjectstLifetimeAfterClick);
		}

		if (m_IdleFx) 
		{
			Destroy (m_IdleFx);
		}

		//Want to do the gem or gold loot chance
		//If there is chance for gems, do the roll for whether it's gold or gems
		BigInteger lootAmount;
		// Chance is compared to a roll in 0 to 1; a chance of 1 or more always gives gems, and a
		// chance below 0 always gives gold.
		if (GlobalStats.HiddenObjectGemChance >= UnityEngine.Random.Range(0f, 1f))
		{
			lootAmount = GlobalStats.HiddenObjectGemAmount.Value;
			InventoryManager.SpawnGems(
				lootAmount, 
				1, //increment per banner...
				transform.position + new Vector3(0f, MonoSingleton<GameClient>.Instance.ClientConstants.m_HiddenObjectsLootSpawnOffset, 0f),//So the loot doesn't spawn in the planet
				transform.position,//start pos 
				true);
			MonoSingleton<ItemBannerManager>.Instance.ShowGems(lootAmount);
		}
		else
		{
			lootAmount = GlobalStats.HiddenObjectGoldAmount.Value;
			InventoryManager.SpawnGold(
				lootAmount,
				5,//increment per banner...
				transform.position + new Vector3(0f, MonoSingleton<GameClient>.Instance.ClientConstants.m_HiddenObjectsLootSpawnOffset, 0f),//So the loot doesn't spawn in the planet
				transform.position,
				true); 
			MonoSingleton<ItemBannerManager>.Instance.ShowGold(lootAmount);
		}
	}

	public bool ProcessAttackOnClick()
	{
		return false;//no damage
	}

	private void Start()
	{
		m_IdleFx = AssetFactory.Instance().InstantiateAsset( 
			(int)MonoSingleton<GameClient>.Instance.ClientConstants.HiddenObjectsIdleFx.GetComponent<TemplateID>());

		if (m_IdleFx) {
			m_IdleFx.SetActive (true);
			m_IdleFx.transform.position = transform.position;
			m_IdleFx.transform.SetParent (transform);
			ResetIdleRotation ();
		}

		// Click and missed FX dont need to be kept track of. We just need to make sure we have cache references so we don't have to load them again with every instantiate
		MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.HiddenObjectsClickFx);
		MonoSingleton<GameClient>.Instance.PoolObject(MonoSingleton<GameClient>.Instance.ClientConstants.HiddenObjectsMissedFX);

		if (m_Collider) 
		{
			m_Collider.enabled = true;
		}
	}

	private void Update()
	{
		// The object becomes clickable once its z passes the threshold, but only while the planet
		// is not rotating.
		if (!m_inView && !MonoSingleton<GameClient>.Instance.PlanetController.IsRotating) {
			Vector3 pos = transform.position;
			if (pos.z < MonoSingleton<GameClient>.Instance.ClientConstants.m_HiddenObjectsClickableThreshold) {
				m_inView = true;
				ResetIdleRotation ();
				return;
			}
		}

		// Records the fight position once the object passes the lower threshold; a later change of
		// fight counts as a miss.
		if (m_inView && !m_disposed && m_targetPos == -1L && MonoSingleton<GameClient>.Instance) {
			if (transform.position.z < MonoSingleton<GameClient>.Instance.ClientConstants.m_HiddenObjectsMinThreshold) {
				m_targetPos = Game.instance.Combat.Position.Fight;
				ResetIdleRotation ();
				return;
			}
		}

		if (m_inView && !m_disposed && m_targetPos != -1L && Game.instance.Combat.Position.Fight != m_targetPos) 
		{
			// Marked disposed first so a miss cannot also be collected by a click.
			m_disposed = true;
			m_targetPos = -1L;
			m_MissedFX = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject ((int)MonoSingleton<GameClient>.Instance.ClientConstants.HiddenObjectsMissedFX.GetComponent<TemplateID>());

			if (m_MissedFX) 
			{
				m_MissedFX.SetActive (true);
				m_MissedFX.transform.position = transform.position;
				m_MissedFX.transform.SetParent (transform);
				m_MissedFX.transform.rotation = new Quaternion ();

				gameObject.GetComponent<MeshRenderer>().enabled = false;

				if (!string.IsNullOrEmpty (m_timerID)) {
					Runnable.Cancel (m_timerID);
				}
				m_timerID = GameUtils.AddTimer (Destroy, "HOV:Destroy", MonoSingleton<GameClient>.Instance.ClientConstants.m_HiddenObjectsLifetimeAfterMiss);
			}

			if (m_IdleFx) 
			{
				Destroy (m_IdleFx);
			}
		}
	}

	private void OnDestroy()
	{
		if (!string.IsNullOrEmpty (m_timerID)) {
			Runnable.Cancel (m_timerID);
		}
	}

	private void ResetIdleRotation()
	{
		if (m_IdleFx) {
			m_IdleFx.transform.rotation = new Quaternion ();
		}
	}

	private void Destroy()
	{
		// Needed because this parameterless Destroy hides Object.Destroy; it is passed to the
		// timer as the callback.
		if (gameObject != null) {
			Destroy (gameObject);
		}
	}
}

public class ItemVisual : CollectibleVisual
{
	const string m_collectLootSound = "Loot_Earn";
	const string m_rareCollectSound = "Loot_EarnRareItem";

	private ItemAsset m_item;
	private bool m_gemLoot;
	private BigInteger m_lootAmount;
	private Accounting.PurchaseInfo m_purchaseInfo;

	public void Init(ItemAsset a_item, Accounting.PurchaseInfo a_purchaseInfo)
	{
		// The item overload calls base.Init first, while the loot overload calls it last.
		base.Init(1);
		m_item = a_item;
		m_purchaseInfo = a_purchaseInfo;
		Game.PlaySoundByName("LootBag_Reveal");
	}

	public void Init(bool a_gemLoot, BigInteger a_amount, Accounting.PurchaseInfo a_purchaseInfo) 
	{
		m_gemLoot = a_gemLoot;
		m_lootAmount = a_amount;
		m_item = null;
		m_purchaseInfo = a_purchaseInfo;
		base.Init (1);
	}

	protected override bool Collect (int a_alreadyCollected, bool a_gameEnding = false)
	{
		// Nothing is granted when the base collect is refused.
		if (!base.Collect (a_alreadyCollected, a_gameEnding)) {
			return false;
		}

		if (m_item != null) 
		{
			MonoSingleton<ItemBannerManager>.Instance.ShowGeneric (m_item.IconTID, m_item.Name, false);
			// Returns false when the inventory rejects the item, so the item counter is not
			// incremented and no sound plays.
			if (InventoryManager.AddItem (m_item, CollectAmount.IntValue(), true, m_purchaseInfo)) {
				if (m_item.ItemBaseType == ItemAsset.ItemType.GOLD_CAULDRON || m_item.ItemBaseType == ItemAsset.ItemType.GOLD_INGREDIENT) {
					Game.PlaySoundAt (gameObject, m_rareCollectSound);
				} else {
					Game.PlaySoundAt(gameObject, m_collectLootSound);
				}
				GlobalStats.LifetimeEarnedItems.Add(1);
				return true;
			}
			return false;
		} 
		else if (m_gemLoot) 
		{
			// Gem and gold loot always report success once spawned.
			InventoryManager.SpawnGems (m_lootAmount, 1, transform.position, null, false);
		} else 
		{
			InventoryManager.SpawnGold (m_lootAmount, 5, transform.position, null, false);
		}
		return true;
	}
}
