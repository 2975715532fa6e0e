/*
 * Plays a pooled effect at this object's position: Start plays the impact effect once, and other
 * code can call PlayConsumeFX. Both methods ask the client's pool manager for the effect and pass
 * it to TimedReturnObject with m_fxTimeout.
 */
using UnityEngine;
using Platform.Utility;

public class EggPlateVisual : MonoBehaviour
{
	#region Data Vairables

	[TemplateIDField(typeof(GameObject), "Consume FX", "FX to Play when the ability is consumed")]
	[SerializeField]
	protected int m_consumeFXID = 0;

	[SerializeField]
	[TemplateIDField(typeof(GameObject), "Impact FX", "FX to Play when the plate spawns")]
	protected int m_impactFXID = 0;

	public float m_fxTimeout = 2.0f;
	#endregion

	#region MonoBehavior
	public void Start()
	{
		PlayEggImpactFX();
	}
	#endregion

	#region Functions
	public void PlayConsumeFX()
	{
		PoolManager poolManager = GameClient.Instance.PoolManager;
		// The effect spawns at the current transform position, so it appears where the plate is
		// when the call is made.
		GameObject objectGO = poolManager.RequestObject(m_consumeFXID, null, new Vector3?(base.transform.position), true);
		new TimedReturnObject(objectGO, m_fxTimeout);
	}
	
	public void PlayEggImpactFX()
	{
		PoolManager poolManager = GameClient.Instance.PoolManager;
		GameObject objectGO = poolManager.RequestObject(m_impactFXID, null, new Vector3?(base.transform.position), true);
		new TimedReturnObject(objectGO, m_fxTimeout);
	}
	#endregion
}
