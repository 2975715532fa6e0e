/*
 * Collects the child hero nodes on Start and sorts them by SeatOrder. SeatHeroes fills those nodes
 * in order from a shuffled copy of the caller's heroes, and RemoveAllHeroes clears every node.
 * GetHeroVisualForHeroInstance scans the nodes for the visual attached to a given hero.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;
using Platform.Utility;

public class HeroNodeManager : MonoBehaviour
{
	protected bool m_bInitialized;
	public bool Initialized { get { return m_bInitialized; } }
	
	//////////////////////////////////////////////
	
	protected List<HeroNodeBehavior> m_nodeList = new List<HeroNodeBehavior>();
	
	/////////////////////////////////////////////////

	public bool HasNodes { get { return m_nodeList != null && m_nodeList.Count > 0; } }
	
	/////////////////////////////////////////////////
	
	// Use this for initialization
	void Start ()
	{
		HeroNodeBehavior[] heroNodes = gameObject.GetComponentsInChildren<HeroNodeBehavior>();
		m_nodeList.AddRange(heroNodes);
		
		// Sorts ascending, so nodes with lower SeatOrder are filled first.
		Sortnodes();
		
		
		m_bInitialized = true;
	}
	
	///////////////////////////////////////////////////////
	
	void OnDestroy()
	{
		// When Game.instance is null, teardown is skipped and the nodes are left as they are.
		if(Game.instance == null)
		{
			return;
		}
		
		RemoveAllHeroes();
		m_nodeList.Clear();
		m_bInitialized = false;
	}
	
	///////////////////////////////////////////////////////
	
	private void Sortnodes()
	{
		m_nodeList.Sort( delegate(HeroNodeBehavior M1, HeroNodeBehavior M2) {return M1.SeatOrder.CompareTo(M2.SeatOrder);} );
	}
	
	///////////////////////////////////////////////////////
	
	//use a seperate copy for this, because we don't want to modify the original because those'll get destroyed if they're not being repurposed
	public void SeatHeroes(List<HeroInstance> a_heroInstances)
	{
		if(a_heroInstances == null || a_heroInstances.Count <= 0)
		{
			return;
		}
		
		if(m_nodeList == null || m_nodeList.Count == 0)
		{
			return;
		}
		
		// Shuffles a copy, so the caller's list keeps its order.
		List<HeroInstance> heroInsts = new List<HeroInstance>(a_heroInstances);
		heroInsts.Shuffle();
		
		//start populating with created heroes
		int iter = 0;
		// With five nodes and three heroes, the three lowest-seat nodes get the shuffled heroes
		// and two stay empty. Heroes beyond the node count are not seated.
		foreach(HeroNodeBehavior hero in m_nodeList)
		{	
			if(iter >= heroInsts.Count)
				break;

			hero.AttachHero(heroInsts[iter++]);
		}	
	}
	
	public void RemoveAllHeroes()
	{
		foreach(HeroNodeBehavior heroNode in m_nodeList)
		{
			heroNode.RemoveHero();	
		}
	}
	
	public HeroVisual GetHeroVisualForHeroInstance(HeroInstance a_inst)
	{
		if (a_inst == null)
		{
			return null;
		}
		
		HeroVisual foundVis = null;
		// Stops at the first node whose hero Equals a_inst; null nodes or empty seats are skipped.
		for (int i = 0; i < m_nodeList.Count && foundVis == null; i++)
		{
			if (m_nodeList[i] == null || m_nodeList[i].Hero == null)
			{
				continue;
			}

			if (m_nodeList[i].Hero.Equals(a_inst))
			{
				foundVis = m_nodeList[i].Visual;
			}
		}
		
		return foundVis;
	}
}
