/*
 * Enlarges the bounds of the MeshFilter's mesh on Start and OnEnable, in edit mode too, by moving
 * the center by m_boundsOffset and growing the size.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ExtendBounds:MonoBehaviour
{

	//Get the old Mesh Vars
	Mesh m_mesh;
	Vector3 oldMeshCenter;
	Vector3 oldMeshExtents;
	public Vector3 m_boundsOffset = new Vector3( 0, 0, 0 );//There are both negative and positive since bounds are symmetric

	void Start()
	{
		extendBounds();
	}

	void OnEnable()
	{
		extendBounds();
	}

	void extendBounds()
	{
		if( !m_mesh )
		{
			getBoundsVars();
		}

		if( !m_mesh )
		{
			return;
		}

		// The size is (extents + 2·|offset|) × 2; for example, extents (1,1,1) and offset
		// (0,0.5,0) give size (2,4,2). Extents are read only once, so repeated calls do not keep
		// growing the bounds.
		m_mesh.bounds = new Bounds( oldMeshCenter + m_boundsOffset, ( ( oldMeshExtents + new Vector3( Mathf.Abs( m_boundsOffset.x ) * 2f, Mathf.Abs( m_boundsOffset.y ) * 2f, Mathf.Abs( m_boundsOffset.z ) * 2f ) ) * 2 ) );
	}

	void getBoundsVars()
	{
		MeshFilter meshfilter = this.gameObject.GetComponent<MeshFilter>();
		if( !meshfilter )
		{
			return;
		}

		m_mesh = meshfilter.mesh;
		if( !m_mesh )
		{
			return;
		}

		oldMeshCenter = m_mesh.bounds.center;
		oldMeshExtents = m_mesh.bounds.extents;
	}
}
