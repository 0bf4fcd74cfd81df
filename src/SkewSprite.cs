/*
 * Shears the quad that the base sprite fill builds, then fits a four-point PolygonCollider2D, if
 * the object has one, to the new corners. OnFill lets the base class build the vertices and
 * offsets them by skewX and skewY, each scaled against the base sizes. It then hands the same list
 * to UpdatePolygonCollider. Simple and Filled sprites move three corners, and 36-vertex Sliced
 * sprites shift each vertex in proportion to its distance from vertex 0. Other sprite types are
 * left unsheared and get no collider path.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sprite is a textured element in the UI hierarchy.
/// </summary>
public class SkewSprite : UISprite
{
    /// <summary>
    /// Horizontal offset of the sheared edge, scaled by mHeight / skewBaseHeight when
    /// skewBaseHeight is not zero.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public float skewX = 0f;
    [HideInInspector]
    [SerializeField]
    public float skewY = 0f;

	/// <summary>
	/// Reference sizes for the skew: zero uses skewX and skewY as raw offsets, otherwise skewX
	/// scales with height and skewY with width, e.g. skewX 10 with base height 100 at height 200
	/// gives 20.
	/// </summary>
	[HideInInspector]
    [SerializeField]
    public float skewBaseWidth = 0f;
    [HideInInspector]
    [SerializeField]
    public float skewBaseHeight = 0f;

    /// <summary>
    /// Allow collider user-configurable with a Vector2, default is Vector2.zero
    /// </summary>
    public Vector2 colliderSizeOffset = Vector2.zero;

    /// <summary>
    /// Vertex indices of the 36-vertex sliced mesh in four groups; the x-shear loop starts at group
    /// 1, so the six vertices in group 0 never move horizontally.
    /// </summary>
    static int[][] xSliceIdx = {
            // sliceX0
            new int[] { 0, 3, 12, 15, 24, 27},
            // sliceX1
            new int[] { 1, 2, 13, 14, 25, 26, 4, 7, 16, 19, 28, 31},
            // sliceX2
            new int[] { 5, 6, 17, 18, 29, 30, 8, 11, 20, 23, 32, 35},
            // sliceX3
            new int[] { 9, 10, 21, 22, 33, 34}
        };

    /// <summary>
    /// Same grouping for the y-shear; group 0 is skipped here too, so its six vertices keep their
    /// y.
    /// </summary>
    static int[][] ySliceIdx = {
            // sliceY3
            new int[] { 0, 1, 4, 5, 8, 9},
            // sliceY2
            new int[] { 3, 2, 7, 6, 11, 10, 12, 13, 16, 17, 20, 21},
            // sliceY1
            new int[] { 15, 14, 19, 18, 23, 22, 24, 25, 28, 29, 32, 33},
            // sliceY0
            new int[] { 27, 26, 31, 30, 35, 34}
        };

    public override void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols)
    {
        // The vertices must exist before they can be offset, so the base fill runs first.
        base.OnFill(verts, uvs, cols);

        if (this.type == Type.Simple || this.type == Type.Filled)
        {
            // An empty fill returns before the collider update, so the collider keeps whatever
            // path it had.
            if (this.type == Type.Filled && this.mFillAmount <= 0) return;

            float skewX0 = this.skewBaseHeight == 0 ? this.skewX : (this.skewX * (this.mHeight / this.skewBaseHeight));
            float skewY0 = this.skewBaseWidth == 0 ? this.skewY : (this.skewY * (this.mWidth / this.skewBaseWidth));

            // The shear also scales with mFillAmount: a skewX0 of 20 at fill 0.5 moves the corners
            // by 10.
            skewX0 = skewX0 * this.mFillAmount;
            skewY0 = skewY0 * this.mFillAmount;

            Vector3 v;
            // Non-inverted, vertex 0 is the fixed anchor: 1 moves in x, 3 in y and 2 in both.
            // Inverted, vertex 2 stays put and 0, 1 and 3 move by the negated offsets.
            if (this.mInvert == false)
            {
                v = verts[1];
                v.x += skewX0;
                verts[1] = v;

                v = verts[2];
                v.x += skewX0;
                v.y += skewY0;
                verts[2] = v;

                v = verts[3];
                v.y += skewY0;
                verts[3] = v;                
            }
            else
            {
                v = verts[0];
                v.x += -skewX0;
                v.y += -skewY0;
                verts[0] = v;

                v = verts[3];
                v.x += -skewX0;
                verts[3] = v;

                v = verts[1];
                v.y += -skewY0;
                verts[1] = v;
            }
        }
        else if (this.type == Type.Sliced)
        {
            // Only the 36-vertex layout matches the index tables, so any other count is left
            // unsheared; unlike the simple case, mFillAmount is not applied here.
            if (36 == verts.Count)
            {
                Vector3 v;
                float lastX = verts[0].x;
                float lastY = verts[0].y;
                // The extents from vertex 0 to vertices 27 and 9 turn each vertex position into a
                // fraction between 0 and 1.
                float width = verts[27].x - verts[0].x;
                float height = verts[9].y - verts[0].y;
                
                float skewX0 = this.skewBaseHeight == 0 ? this.skewX : (this.skewX * (this.mHeight / this.skewBaseHeight));
                float skewY0 = this.skewBaseWidth == 0 ? this.skewY : (this.skewY * (this.mWidth / this.skewBaseWidth));

                if (0 != skewX0){
                    for (int x = 1; x < SkewSprite.xSliceIdx.Length; ++x)
                    {
                        for (int y = 0; y < SkewSprite.xSliceIdx[x].Length; ++y)
                        {
                            int srcIndex = SkewSprite.xSliceIdx[x][y];
                            v = verts[srcIndex];
                            // The shift grows with height above vertex 0: with height 100 and
                            // skewX0 20, a vertex 50 up moves 10 to the right.
                            v.x += (v.y - lastY) / height * skewX0;
                            verts[srcIndex] = v;
                        }
                    }
                }

                // This pass reads v.x after the x-shear has already moved the vertices, so
                // swapping the two passes would change the result.
                if (0 != skewY0){
                    for (int y = 1; y < SkewSprite.ySliceIdx.Length; ++y)
                    {
                        for (int x = 0; x < SkewSprite.ySliceIdx[y].Length; ++x)
                        {
                            int srcIndex = SkewSprite.ySliceIdx[y][x];
                                v = verts[srcIndex];
                            v.y += (v.x - lastX) / width * skewY0;
                            verts[srcIndex] = v;
                        }
                    }
                }
            }
        }

        // Looked up on every fill; without a PolygonCollider2D the update returns at once.
        PolygonCollider2D collider2D = GetComponent<PolygonCollider2D>();
        UpdatePolygonCollider(verts, collider2D);
    }

    public void UpdatePolygonCollider(List<Vector3> verts, PolygonCollider2D collider2D)
    {
        if (null == collider2D)
        {
            return;
        }

        Vector2[] path = null;
        if (this.type == Type.Simple || this.type == Type.Filled)
        {
            // The implicit Vector3-to-Vector2 conversion drops z.
            path = new Vector2[] { verts[0], verts[1], verts[2], verts[3] };
        }
        else if (this.type == Type.Sliced)
        {
            int count = verts.Count;
            // With 36 vertices cx is 9, so the corners are vertices 0, 9, 34 and 27.
            int cx = count / 4;

            path = new Vector2[] { verts[0], verts[cx], verts[count-2], verts[cx * 3] };
        }

        // If point 0 is the lower-left corner and point 2 the upper-right, each corner moves half
        // the offset outward. An offset of (10, 4) then widens the shape by 10 and raises its
        // height by 4, and negative values shrink it.
        if (null != path && 4 == path.Length)
        {
            // user-configurable part
            path[0].x -= this.colliderSizeOffset.x / 2.0f;
            path[0].y -= this.colliderSizeOffset.y / 2.0f;

            path[1].x -= this.colliderSizeOffset.x / 2.0f;
            path[1].y += this.colliderSizeOffset.y / 2.0f;

            path[2].x += this.colliderSizeOffset.x / 2.0f;
            path[2].y += this.colliderSizeOffset.y / 2.0f;

            path[3].x += this.colliderSizeOffset.x / 2.0f;
            path[3].y -= this.colliderSizeOffset.y / 2.0f;

            // Setting pathCount to 1 drops any extra paths before path 0 is replaced.
            collider2D.pathCount = 1;
            collider2D.SetPath(0, path);
        }
    }
}
