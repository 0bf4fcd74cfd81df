/*
 * After each geometry fill, a sprite fits an attached PolygonCollider2D to the drawn quad.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlideSprite : UISprite {
	[HideInInspector][SerializeField] protected float[] slidePointsX;

	protected void Fill (List<Vector3> verts, List<Vector2> uvs, List<Color> cols, Rect outer, Rect inner) {
	}

	public override void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols) {
		base.OnFill(verts, uvs, cols);
		UpdatePolygonCollider (verts);
	}

	/// <summary>
	/// Does nothing without a PolygonCollider2D. Simple and Filled sprites use their first four
	/// vertices as one path. Sliced sprites pick four vertices, so 36 vertices give indices 0, 9,
	/// 34 and 27. Other types leave the collider unchanged.
	/// </summary>
	private void UpdatePolygonCollider(List<Vector3> verts) {
		var pc = GetComponent<PolygonCollider2D> ();
		if (null == pc) {
			return;
		}
		if ((Type.Simple == type || Type.Filled == type) && 4 <= verts.Count) {
			Vector2[] paths = {
				verts [0],
				verts [1],
				verts [2],
				verts [3],
			};

			pc.pathCount = 1;
			pc.SetPath (0, paths);
		} else if (Type.Sliced == type) {
			int count = verts.Count;
			int slideIndex = count / 4;
			Vector2[] paths = {
				verts [0],
				verts [slideIndex],
				verts [count - 2],
				verts [slideIndex * 3],
			};

			pc.pathCount = 1;
			pc.SetPath (0, paths);
		}
	}
}
