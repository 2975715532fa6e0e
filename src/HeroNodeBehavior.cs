/*
 * Seats one hero's visual at this node's position and rotation, and returns the visual to the pool
 * when removed. InUse and Visual both follow the cached visual, and Hero is tracked alongside it.
 */
using UnityEngine;
using Platform.Utility;

public class HeroNodeBehavior : MonoBehaviour
{
	public int m_iSeatOrder = 1;
	
	public bool InUse { get { return m_heroVisual != null; } }
	
	public int SeatOrder { get { return m_iSeatOrder; } }
	
	public HeroInstance Hero { get; private set; }
	
	public HeroVisual Visual { get { return m_heroVisual; } }
	
	protected HeroVisual m_heroVisual;

	///////////////////////////////////////////////////

	public void AttachHero(HeroInstance a_hero)
	{
		Hero = a_hero;
		
		// a_hero must be non-null; a new visual is created on every attach.
		m_heroVisual = a_hero.CreateHeroVisual();
		
		Transform nodeTransform = this.transform;
		Transform heroTransform = m_heroVisual.transform;
		
		heroTransform.position = nodeTransform.position;
		heroTransform.rotation = nodeTransform.rotation;
		
		m_heroVisual.ShowFeastHall();
	}
	
	///////////////////////////////////////////////////
	
	public void RemoveHero()
	{
		if(m_heroVisual == null)
		{
			return;
		}
		
		// Without a GameClient the visual and Hero are kept, so InUse stays true.
		if(GameClient.Instance == null)
		{
			return;
		}
		
		GameClient.Instance.PoolManager.ReturnObject(m_heroVisual.gameObject);
		m_heroVisual = null;
        Hero = null;
	}
}
