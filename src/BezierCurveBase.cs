using UnityEngine;

public abstract class BezierCurveBase
{
	protected Vector3 m_vStart = Vector3.zero;

	protected Vector3 m_vEnd = Vector3.zero;

	public BezierCurveBase()
	{}

	public BezierCurveBase( Vector3 a_vStart, Vector3 a_vEnd )
	{
		m_vStart = a_vStart;
		m_vEnd = a_vEnd;
	}

	public Vector3 StartPoint
	{
		get { return m_vStart; }
		set { m_vStart = value; }
	}

	public Vector3 EndPoint
	{
		get { return m_vEnd; }
		set { m_vEnd = value; }
	}

	/// <summary>
	/// Assumes the start and end points are fixed. If you need to remove debug
	/// calls in non-debug builds you can use [Conditional("DEBUG")].
	/// </summary>
	public virtual void DrawDebugCurve( float a_timeStep = 0.1f )
	{
		// The gizmo colour is saved and restored so callers keep their own colour.
		Color orgColor = UnityEngine.Gizmos.color;
		UnityEngine.Gizmos.color = Color.green;
		UnityEngine.Gizmos.DrawSphere( m_vStart, 1f );
		UnityEngine.Gizmos.DrawSphere( m_vEnd, 1f );
		UnityEngine.Gizmos.color = orgColor;

		float t = 0f;
		// Samples start after stepping, so t = 0 is never drawn, and the last sample may pass 1.
		// Example: a step of 0.3 draws 0.3, 0.6, 0.9 and 1.2. A step of zero or less never ends
		// the loop.
		while ( t < 1f )
		{
			t += a_timeStep;
			Vector3 curvePoint = GetPointAtTime( t );
			UnityEngine.Gizmos.DrawSphere( curvePoint, 1f );
		}
	}

	/// <summary>
	/// Implement this method in your derived class to return a position on your curve
	/// based on a time value from 0 - 1.
	/// </summary>
	public abstract Vector3 GetPointAtTime( float a_time );
}

/// <summary>
/// A Bezier curve with no control points, it is a straight line between the
/// start and end points.
/// </summary>
public class LinearBezierCurve : BezierCurveBase
{
	public LinearBezierCurve()
	{}

	public LinearBezierCurve( Vector3 a_vStart, Vector3 a_vEnd )
		: base( a_vStart, a_vEnd )
	{}

	/// <summary>
	/// Plain interpolation: t = 0 gives the start, t = 1 the end. Values outside 0..1 extrapolate
	/// along the line.
	/// </summary>
	public override Vector3 GetPointAtTime( float a_time )
	{
		float revT = 1f - a_time;

		return ( revT * m_vStart ) + ( a_time * m_vEnd );
	}
}

public class QuadraticBezierCurve : BezierCurveBase
{
	protected Vector3 m_vControlPoint;

	public QuadraticBezierCurve()
	{}

	public QuadraticBezierCurve( Vector3 a_vStart, Vector3 a_vEnd, Vector3 a_vControlPoint )
		: base( a_vStart, a_vEnd )
	{
		m_vControlPoint = a_vControlPoint;
	}

	public Vector3 ControlPoint
	{
		get { return m_vControlPoint; }
		set { m_vControlPoint = value; }
	}

	/// <summary>
	/// Quadratic Bernstein form (1-t)^2 P0 + 2(1-t)t C + t^2 P1. At t = 0.5 the weights are 0.25,
	/// 0.5 and 0.25.
	/// </summary>
	public override Vector3 GetPointAtTime( float a_time )
	{
		float revT = 1f - a_time;
		float tts = a_time * a_time;
		float revTts = revT * revT;

		Vector3 pos = ( revTts * m_vStart ) + ( 2f * revT * a_time * m_vControlPoint ) + ( tts * m_vEnd );
		return pos;
	}

	public override void DrawDebugCurve( float a_timeStep = 0.1f )
	{
		base.DrawDebugCurve( a_timeStep );
		Color orgColor = UnityEngine.Gizmos.color;
		UnityEngine.Gizmos.color = Color.magenta;
		UnityEngine.Gizmos.DrawSphere( m_vControlPoint, 1f );
		UnityEngine.Gizmos.DrawLine( m_vStart, m_vControlPoint );
		UnityEngine.Gizmos.DrawLine( m_vEnd, m_vControlPoint );
		UnityEngine.Gizmos.color = orgColor;
	}
}

/// <summary>
/// A quick explanation:
/// 
/// Add the start and end points 
/// Then add helper control points to "pull" the curve in that direction
/// 
/// Example: if you wanted to create a curve from point 0.0 to point 10.0 but you want
/// the curve to rapidly curve up into the air then back down to arrive at the end point, you
/// could use this curve and set the control points to:
/// 
/// Start Point = 0.0
/// End Point = 10.0
/// Start Control point = 0.0, 10.0
/// End Control point = 10.0, 10.0
/// </summary>
public class CubicBezierCurve : BezierCurveBase
{
	protected Vector3 m_vStartControlPoint;
	protected Vector3 m_vEndControlPoint;

	public CubicBezierCurve()
	{}

	public CubicBezierCurve( Vector3 a_vStart, Vector3 a_vEnd, Vector3 a_vStartControlPoint, Vector3 a_vEndControlPoint ) : 
	base( a_vStart, a_vEnd )
	{
		m_vStartControlPoint = a_vStartControlPoint;
		m_vEndControlPoint = a_vEndControlPoint;
	}
	
	public Vector3 StartControlPoint
	{
		get { return m_vStartControlPoint; }
		set { m_vStartControlPoint = value; }
	}
	
	public Vector3 EndControlPoint
	{
		get { return m_vEndControlPoint; }
		set { m_vEndControlPoint = value; }
	}
	
	/// <summary>
	/// Cubic Bernstein form. At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125, and they
	/// always sum to 1.
	/// </summary>
	public override Vector3 GetPointAtTime( float a_time )
	{
		float tsq = a_time * a_time;
		float tQube = tsq * a_time;
		
		float revT = 1f - a_time;
		float revTsq = revT * revT;
		float revTQube = revTsq * revT;
		
		Vector3 pos = revTQube * m_vStart;
		pos += ( 3 * revTsq * a_time ) * m_vStartControlPoint;
		pos += ( 3 * revT * tsq ) * m_vEndControlPoint;
		pos += tQube * m_vEnd;
		
		return pos;
	}

	public override void DrawDebugCurve( float a_timeStep = 0.1f )
	{
		base.DrawDebugCurve( a_timeStep );
		Color orgColor = UnityEngine.Gizmos.color;
		UnityEngine.Gizmos.color = Color.blue;
		UnityEngine.Gizmos.DrawSphere( m_vStartControlPoint, 1f );

		UnityEngine.Gizmos.color = Color.yellow;
		UnityEngine.Gizmos.DrawSphere( m_vEndControlPoint, 1f );

		UnityEngine.Gizmos.color = Color.magenta;
		UnityEngine.Gizmos.DrawLine( m_vStart, m_vStartControlPoint );
		UnityEngine.Gizmos.DrawLine( m_vStartControlPoint, m_vEndControlPoint );
		UnityEngine.Gizmos.DrawLine( m_vEnd, m_vEndControlPoint );
		UnityEngine.Gizmos.color = orgColor;
	}
}
