/*
 * Flips a UI graphic by mirroring its vertices' UVs around the centre of their UV bounding box,
 * separately on each axis. The geometry is left untouched, so the sprite's image turns over within
 * the same rectangle.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFlipper : MonoBehaviour, IMeshModifier
{
	public bool flipX;
	public bool flipY;

	/// <summary>
	/// This overload does nothing. All the work happens in the VertexHelper overload.
	/// </summary>
	public void ModifyMesh(Mesh m)
	{
		{ /* do nothing, we are using IMeshModifier */ }
	}

	public void ModifyMesh(VertexHelper vh)
	{
		// The sentinels are replaced by the first vertex. With no vertices, both loops are
		// skipped.
		var minx = 9999999f;
		var miny = 9999999f;
		var maxx = -999999f;
		var maxy = -999999f;

		var uv = new UIVertex();

		// Get the min-max uv
		for (var i = 0; i < vh.currentVertCount; i++)
		{
			vh.PopulateUIVertex(ref uv, i);

			if (uv.uv0.x < minx)
			{
				minx = uv.uv0.x;
			}
			if (uv.uv0.y < miny)
			{
				miny = uv.uv0.y;
			}
			if (uv.uv0.x > maxx)
			{
				maxx = uv.uv0.x;
			}
			if (uv.uv0.y > maxy)
			{
				maxy = uv.uv0.y;
			}
		}

		// For example, UVs spanning 0.2–0.6 have a midpoint of 0.4, so x 0.25 becomes 0.55.
		var midx = (minx + maxx) * 0.5f;
		var midy = (miny + maxy) * 0.5f;

		for (var i = 0; i < vh.currentVertCount; i++)
		{
			vh.PopulateUIVertex(ref uv, i);

			if (flipX)
			{
				uv.uv0.x = midx + (uv.uv0.x - midx) * -1f;
			}
			if (flipY)
			{
				uv.uv0.y = midy + (uv.uv0.y - midy) * -1f;
			}

			vh.SetUIVertex(uv, i);
		}
	}
}
