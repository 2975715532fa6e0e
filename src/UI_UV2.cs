using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Sets the UV2 of a mesh, with options.
/// </summary>
/// This version uses UIVetexes and the UIVetexStream rather than pure mesh UVs
[AddComponentMenu("UI/Effects/KI/UI UV2")]
public class UI_UV2 : MonoBehaviour, IMeshModifier
{
    /// <summary>
    /// How the UV coordinates should be calculated and assigned.
    /// </summary>
    public enum UVMode
    {
        STRETCH,
        TILE_X,
        TILE_Y,
        LOCAL
    };
    [Tooltip( "How the UV coordinates should be calculated and assigned.\n  STRETCH: Stretch to fill the width and height (0 to 1).\n  TILE_X: Stretch to fill the height and tile in squares along the width.\n  TILE_Y: Stretch to fill the width and tile in squares along the height.\n  LOCAL: Use the vertices' local coordinates (0 to max-min).")]
    [SerializeField]  protected  UVMode m_uvMode;
    public void ModifyMesh(Mesh mesh)
    {
        throw new System.InvalidOperationException("Call to obsolete IMeshModifier.ModifyMesh");
    }

    public  void ModifyMesh(VertexHelper a_vh)
    {
        List<UIVertex> verts = new List<UIVertex>();
        // The stream is read into a new list and written back to the helper once the UVs are set.
        a_vh.GetUIVertexStream( verts);

        if (!isActiveAndEnabled || verts.Count == 0)
            return;

        float xMin, xMax, yMin, yMax, vertX, vertY, xMod, yMod;
        int vertCount, vertIndex;

        xMin = xMax = verts[0].position.x;
        yMin = yMax = verts[0].position.y;

        for (vertCount = verts.Count, vertIndex = 1; vertIndex < vertCount; vertIndex++)
        {
            vertX = verts[vertIndex].position.x;
            if (vertX>xMax)
                xMax= vertX;
            else
                if(vertX<xMin)
                    xMin= vertX;

            vertY = verts[vertIndex].position.y;
            if (vertY > yMax)
                yMax = vertY;
            else
                if(vertY<yMin)
                    yMin= vertY;
        }
        // A degenerate axis uses a scale of 1 to avoid dividing by zero.
        xMod = (xMax == xMin) ? 1f : 1f / (xMax - xMin);
        yMod = (yMax == yMin) ? 1f : 1f / (yMax - yMin);
        switch (m_uvMode)
        {
            case UVMode.STRETCH:
                UpdateUVs(verts,xMin, yMin, xMod, yMod); //Modified as a local bound should be used. Global can be used if some overlap is desired (eg scroll)
                break;
            case UVMode.TILE_X:
                // TILE_X scales both axes by the height, so a 200x50 rect gets U from 0 to 4 and V
                // from 0 to 1.
                UpdateUVs(verts, xMin, yMin, yMod, yMod);
                break;
            case UVMode.TILE_Y:
                UpdateUVs(verts, xMin, yMin, xMod, xMod);
                break;
            case UVMode.LOCAL:
                // LOCAL uses raw distances from the minimum corner, e.g. a 200-wide rect gives U
                // from 0 to 200.
                UpdateUVs(verts, xMin, yMin, 1f, 1f);
                break;
        }
        a_vh.Clear();
        a_vh.AddUIVertexTriangleStream(verts);
    }

    protected static void UpdateUVs( List<UIVertex> a_verts, float a_XMin, float a_YMin, float a_fXMod, float a_fYMod)
    {
        UIVertex vert;
        Vector2 uv;
        for(int i=0,count=a_verts.Count;i<count;i++)
        {
            vert = a_verts[i];
            uv = new Vector2((vert.position.x - a_XMin) * a_fXMod,(vert.position.y - a_YMin) * a_fYMod);
            // Only uv1 is written; uv0 keeps the texture coordinates.
            vert.uv1 = uv; //Set UV1 == UV2
            a_verts[i] = vert;
        }
    }
}
