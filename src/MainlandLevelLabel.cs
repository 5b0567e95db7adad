/*
 * Draws a level number as a flat mesh of quads, one per digit, cut from a horizontal atlas of
 * digits 0 to 9 whose pixel widths are in atlasData. Show displays index + 1, centres it on the
 * origin in the XZ plane and rebuilds the mesh in place.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class MainlandLevelLabel : MonoBehaviour
{
	public float scale = 1;
	public int[] atlasData;
	public Texture2D atlasTexture;
	private Mesh mesh;

	void Awake()
	{
		mesh = GetComponent<MeshFilter>().mesh;
	}

	public void Show(int index)
	{
		if (index < 0)
		{
			return;
		}

		mesh.Clear();

		string value = (index + 1).ToString();

		// Subtracting 48, the ASCII code of '0', turns characters into digit values; index 11
		// shows "12" and yields 1 and 2.
		int[] valuesPtr = Encoding.Default.GetBytes(value).Select(c => (int)c - 48).ToArray();

		int[] widths = valuesPtr.Select(i => atlasData[i]).ToArray();

		int totalWdith = widths.Sum();

		Vector3[] vertices = new Vector3[value.Length * 4];
		Vector2[] uv = new Vector2[value.Length * 4];
		int[] triangles = new int[value.Length * 6];

		// Starting at minus half the total width centres the text; widths 10 and 12 start at -11.
		float currentPos = -totalWdith / 2f;

		for (int i = 0; i < value.Length; i++)
		{
            var index_i = valuesPtr[i];
			var atlasWidth = widths[i];

			// Each quad spans the digit's width and the atlas height, both multiplied by scale.
			vertices[i * 4] = new Vector3(currentPos * scale, 0, -atlasTexture.height / 2f * scale);
			vertices[i * 4 + 1] = new Vector3((currentPos + atlasWidth) * scale, 0, -atlasTexture.height / 2f * scale);
			vertices[i * 4 + 2] = new Vector3(currentPos * scale, 0, atlasTexture.height / 2f * scale);

			vertices[i * 4 + 3] = new Vector3((currentPos + atlasWidth) * scale, 0, atlasTexture.height / 2f * scale);

			var tWidth = 0;
			// A digit's left edge in the atlas is the sum of the widths of all smaller digits.
			for (var k = 0; k < index_i; k++)
            {
				tWidth += atlasData[k];
            }

			uv[i * 4] = new Vector2((float)tWidth / atlasTexture.width, 0);
			uv[i * 4 + 1] = new Vector2((float)(tWidth + atlasWidth) / atlasTexture.width, 0);
			uv[i * 4 + 2] = new Vector2((float)tWidth / atlasTexture.width, 1);
			uv[i * 4 + 3] = new Vector2((float)(tWidth + atlasWidth) / atlasTexture.width, 1);

			// Two triangles per quad, wound 0-2-3 and 0-3-1.
			triangles[i * 6] = i * 4;
			triangles[i * 6 + 1] = i * 4 + 2;
			triangles[i * 6 + 2] = i * 4 + 3;

			triangles[i * 6 + 3] = i * 4;
			triangles[i * 6 + 4] = i * 4 + 3;
			triangles[i * 6 + 5] = i * 4 + 1;

			currentPos += atlasWidth;
		}

		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
	}
}
