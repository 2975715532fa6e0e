using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tap area of the game screen: where weak spots may appear and where the enemy stands.
/// </summary>
public class AttackPanelControl : MonoBehaviour
{
	[SerializeField]
	private List<RectTransform> m_weakSpots = new List<RectTransform>();
	[SerializeField]
	private Transform m_enemyTransform;

	public List<RectTransform> WeakSpots
	{
		get { return m_weakSpots; }
	}

	public Transform EnemyTransform
	{
		get { return m_enemyTransform; }
	}
}
