/*
 * Switches off a wedge's decoration meshes while they sit in a region bounded by two planes
 * derived from the world sphere and a fixed near-plane point, and back on when they leave it.
 * UpdatePlanes must run first to build the planes. SortDecorations then orders a wedge's
 * decoration renderers into a ClipState, and each Clip call moves that state's cursor through the
 * order. Clip tests flatten points to x = 0, so they work in the YZ plane.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WorldClipper
{
	private class SortNode
	{
		public float SortFactor;
		public MeshRenderer Renderer;

		public override string ToString()
		{
			return SortFactor.ToString();
		}
	}

	public class ClipState
	{
		public MeshRenderer [] m_sortedObjs;
		public int m_current;

		public void Clear()
		{
			for( int i = 0; i < m_sortedObjs.Length; ++i )
				m_sortedObjs[i] = null;

			m_sortedObjs = null;
		}
	}

	private const float WORLD_RADIUS = 112.0f;

	private readonly Vector3 WORLD_ORIGIN = Vector3.zero;
	private readonly Vector3 WEDGE_START = new Vector3( 0.0f, WORLD_RADIUS, 0.0f );
	private readonly Vector3 NEAR_PLANE_TOP = new Vector3( 0.0f, 118.30f, -1.60f );

	private Plane Horizon;
	private Plane ClipStart;
	private Vector3 TangentPoint;
	private bool PlanesValid = false;

	public ClipState SortDecorations( GameObject a_wedge )
	{
		List<SortNode> renderers = new List<SortNode>();
		Transform decor = a_wedge.transform.FindChild( "wedge_decorations" );
		if( decor != null )
		{
			MeshRenderer [] decs = decor.GetComponentsInChildren<MeshRenderer>();
			foreach( MeshRenderer rend in decs )
			{
				bool isHidden = false;
				Transform trans = rend.transform;
				// Checks the renderer's transform and its parents up to decor, and skips the
				// renderer if any of them carries HiddenObjectVisual.
				do
				{
					if( trans.GetComponent<HiddenObjectVisual>() != null )
					{
						isHidden = true;
						break;
					}
					trans = trans.parent;
				} while( trans != decor );
 
				if( isHidden )
					continue;

				bool visible;
				float sortFactor = GetSortFactor( a_wedge, rend.transform, out visible );
				if( visible )
				{
					SortNode node = new SortNode();
					node.SortFactor = sortFactor;
					node.Renderer = rend;
					renderers.Add( node );
				}
			}
		}

		if( renderers.Count == 0 )
			return null;

		// Sorts in ascending order; because GetSortFactor returns a negated angle, the renderer
		// with the largest angle comes first.
		renderers.Sort( ( SortNode a, SortNode b ) =>
		{
			return a.SortFactor.CompareTo( b.SortFactor );
		} );

		ClipState state = new ClipState();
		state.m_sortedObjs = new MeshRenderer[renderers.Count];
		for( int i = 0; i < renderers.Count; ++ i )
			state.m_sortedObjs[i] = renderers[i].Renderer;

		state.m_current = 0;

		return state;
	}

	/// <summary>
	/// Steps forward disabling clipped renderers and backward re-enabling unclipped ones, stopping
	/// at either end or at the clipped/unclipped boundary. E.g. with order A, B, C, cursor 0 and
	/// only A and B clipped: A and B are disabled (cursor 2); C is unclipped, so the cursor backs
	/// to 1; B is already off and C is still unclipped, so 1 is stored.
	/// </summary>
	public void Clip(ClipState a_state)
	{
		int i = a_state.m_current;

		while( true )
		{
			MeshRenderer rend = a_state.m_sortedObjs[i];

			bool clipped = Clip( rend.transform );
			if( clipped )
			{
				if( rend.enabled )
				{
					rend.enabled = false;
					if( i + 1 < a_state.m_sortedObjs.Length )
						++ i;
					else
						break;
				}
				else
				{
					if( i + 1 < a_state.m_sortedObjs.Length )
					{
						MeshRenderer nextRend = a_state.m_sortedObjs[i + 1];
						clipped = Clip( nextRend.transform );
						if( clipped )
						{
							++i;
							nextRend.enabled = false;
						}
						else
							break;
					}
					else
						break;
				}
			}
			else
			{
				if( !rend.enabled )
					rend.enabled = true;

				if( i > 0 )
					-- i;
				else
					break;
			}
		}

		a_state.m_current = i;
	}

	public bool UpdatePlanes()
	{
		PlanesValid = false;

		if( Game.instance == null )
			return false;

		Vector3 pointOnPlane = NEAR_PLANE_TOP;
		pointOnPlane.x = 0.0f;

		Vector3 survivorPos = pointOnPlane - WORLD_ORIGIN;
		// The angle at the origin between the near point and the point where a line from it
		// touches the sphere is acos(radius/distance): here acos(112/118.31), about 18.8 degrees.
		float tangentAngle = (float)Math.Acos( (double)WORLD_RADIUS / survivorPos.magnitude );
		Quaternion rotation = Quaternion.Euler( tangentAngle * Mathf.Rad2Deg, 0.0f, 0.0f );
		Vector3 tangentPoint = rotation * survivorPos.normalized;
		TangentPoint = WORLD_RADIUS * tangentPoint;

		Vector3 nearToTangent = TangentPoint - pointOnPlane;

		// Horizon is the sphere's tangent plane at TangentPoint; ClipStart passes through that
		// same point, with its normal along the line from the near point.
		Horizon = new Plane( tangentPoint, TangentPoint );
		ClipStart = new Plane( nearToTangent.normalized, TangentPoint );

		PlanesValid = true;

		return true;
	}

	private float GetSortFactor( GameObject a_wedge, Transform a_trans, out bool a_intersects )
	{
		Vector3 point = ComputeClipPoint( a_trans );
		point.x = 0.0f;

		Vector3 p = point - WORLD_ORIGIN;

		Vector3 P_t = TangentPoint - WORLD_ORIGIN;
		Vector3 N = ClipStart.normal;

		float p_t_dot_n = Vector3.Dot( N, P_t );
		// E is the discriminant of a quadratic in d built from TangentPoint, the ClipStart normal
		// and the point's distance from the origin; below zero there is no real root, and the
		// renderer counts as not visible.
		float E = p_t_dot_n*p_t_dot_n - P_t.sqrMagnitude + p.sqrMagnitude;
		if( E < 0.0f )
		{
			a_intersects = false;
			return 0.0f;
		}

		float sqrtE = (float)Math.Sqrt( E );
		float d_1 = -p_t_dot_n + sqrtE;
		float d_2 = -p_t_dot_n - sqrtE;
		float d = System.Math.Min( d_1, d_2 );

		Vector3 wedgePos = a_wedge.transform.rotation * WEDGE_START;
		float wedgeAngle = Vector3.Dot( WEDGE_START, wedgePos ) / (WORLD_RADIUS * wedgePos.magnitude);
		wedgeAngle = Math.Max( -1.0f, Math.Min( 1.0f, wedgeAngle ) );
		wedgeAngle = (float)Math.Acos( wedgeAngle ) * Mathf.Rad2Deg;
		Quaternion wedgeAxisRotation = Quaternion.Euler( -wedgeAngle + 90.0f, 0.0f, 0.0f );
		Vector3 IsectPoint = (wedgeAxisRotation * p) + WORLD_ORIGIN;

		Vector3 worldPoint = P_t - ClipStart.normal * d;
		if( Horizon.GetSide( IsectPoint ) || Horizon.GetSide( a_trans.position ) )
		{
			a_intersects = false;
			return 0.0f;
		}

		Vector3 worldVector = worldPoint - WORLD_ORIGIN;
		Vector3 wedgeVector = IsectPoint - WORLD_ORIGIN;
		double d_dot = Vector3.Dot( worldVector.normalized, wedgeVector.normalized );
		d_dot = Math.Max( -1.0, Math.Min( 1.0, d_dot ) );
		float worldAngle = (float)System.Math.Acos( d_dot );

		a_intersects = true;

		return -worldAngle * Mathf.Rad2Deg;
	}

	private Vector3 ComputeClipPoint( Transform a_trans )
	{
		Vector3 point = a_trans.position;
		MeshFilter filter = a_trans.GetComponent<MeshFilter>();
		Mesh mesh = filter != null ? filter.sharedMesh : null;
		if( mesh != null )
		{
			Vector3 extent = mesh.bounds.center;
			extent.y += mesh.bounds.extents.y;
			Vector3 worldExtent = a_trans.TransformPoint( extent );

			if( point.sqrMagnitude < 0.1f )
			{
				point = worldExtent;
			}
			else
			{
				float pointMag = point.magnitude;
				// Pushes the position outward along its own direction by its distance to the mesh
				// top; e.g. (0, 112, 0) with the top 3 units away becomes (0, 115, 0).
				point = (1.0f + (worldExtent - point).magnitude / pointMag) * point;
			}
		}
		return point;
	}

	private bool Clip( Transform a_trans )
	{
		if( a_trans == null )
			return false;

		return Clip( ComputeClipPoint( a_trans ) );
	}

	private bool Clip( Vector3 a_point )
	{
		if( !PlanesValid )
			return false;

		a_point.x = 0.0f;

		// A point is clipped only when it is on the positive side of ClipStart and not on the
		// positive side of Horizon; without valid planes nothing is clipped.
		if( !ClipStart.GetSide( a_point ) )
			return false;

		if( Horizon.GetSide( a_point ) )
			return false;

		return true;
	}
}
