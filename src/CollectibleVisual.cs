using UnityEngine;
using Platform.Utility;

/// <summary>
/// Base of the pooled pickups (gold, gems, essence, loot, keys). A pickup flies toward its target,
/// if it has one, and is collected when clicked or, passively, once m_autoCollectDelay runs out.
/// Each pickup is collected once and then goes back to the pool.
/// </summary>
public class CollectibleVisual : MonoBehaviour, IClickCollect
{
	[SerializeField]
	protected float m_autoCollectDelay = 2f;

	[SerializeField]
	protected float m_flySpeed = 10f;

	private Vector3? m_target;
	private float m_elapsed;
	private bool m_collected = true;

	public BigInteger CollectAmount { get; set; }

	public virtual void Init(BigInteger a_amount, Vector3? a_target = null, bool a_hiddenObjectSound = false)
	{
		CollectAmount = a_amount;
		m_target = a_target;
		m_elapsed = 0f;
		m_collected = false;
	}

	public void CollectClicked(int a_alreadyCollected)
	{
		CollectibleClicked(a_alreadyCollected, false);
	}

	public bool ProcessAttackOnClick()
	{
		return false;
	}

	protected virtual void CollectibleClicked(int a_alreadyCollected, bool a_gameEnding)
	{
		Finish(a_alreadyCollected, a_gameEnding);
	}

	/// <summary>
	/// Returns false when the pickup was already collected; subclasses credit the amount only after
	/// this returns true.
	/// </summary>
	protected virtual bool Collect(int a_alreadyCollected, bool a_gameEnding = false)
	{
		if (m_collected)
		{
			return false;
		}

		m_collected = true;
		return true;
	}

	private void Update()
	{
		if (m_collected)
		{
			return;
		}

		if (m_target.HasValue)
		{
			transform.position = Vector3.MoveTowards(transform.position, m_target.Value, m_flySpeed * Time.deltaTime);
		}

		m_elapsed += Time.deltaTime;
		if (m_elapsed >= m_autoCollectDelay)
		{
			Finish(0, false);
		}
	}

	private void Finish(int a_alreadyCollected, bool a_gameEnding)
	{
		if (m_collected)
		{
			return;
		}

		Collect(a_alreadyCollected, a_gameEnding);
		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(gameObject);
		}
	}
}
