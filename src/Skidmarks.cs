using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skid marks, kept as strips of quads in this object's mesh. Each section joins the section before it
/// in its strip, and its intensity is its strength, the alpha of its vertex colour. The newest
/// sections replace the oldest past cMaxMarks.
/// </summary>
public class Skidmarks : MonoBehaviour
{
	private const int cMaxMarks = 1024;
	private const float cMarkWidth = 0.3f;
	// Lifts the marks off the ground, so they are drawn over it.
	private const float cGroundOffset = 0.02f;
	// A section closer than this to the last one is not laid.
	private const float cMinDistance = 0.1f;
	
	private MarkSection[] pMarks = new MarkSection[cMaxMarks];
	private int pMarkCount;
	private bool pUpdated;
	
	private class MarkSection
	{
		public Vector3 position;
		public Vector3 positionLeft;
		public Vector3 positionRight;
		public float intensity;
		public int lastIndex;
	}
	
	/// <summary>
	/// Adds a section joined to lastIndex's strip (-1 starts a new strip) and returns its index, to be
	/// passed as lastIndex next time. Nothing is laid on ground "None", where -1 is returned.
	/// </summary>
	public int AddSkidMark(Vector3 aPosition, Vector3 aNormal, float aIntensity, int aLastIndex, string aGroundType)
	{
		if(aGroundType == "None")
		{
			return -1;
		}
		if(aLastIndex != -1 && Vector3.Distance(aPosition, pMarks[aLastIndex].position) < cMinDistance)
		{
			return aLastIndex;
		}
		
		MarkSection tMark = new MarkSection();
		tMark.position = aPosition;
		tMark.intensity = aIntensity;
		tMark.lastIndex = aLastIndex;
		if(aLastIndex != -1)
		{
			// The strip's sides stand across its direction, on the ground.
			MarkSection tLast = pMarks[aLastIndex];
			Vector3 tSide = Vector3.Cross(aPosition - tLast.position, aNormal).normalized * (cMarkWidth * 0.5f);
			Vector3 tLifted = aPosition + aNormal * cGroundOffset;
			tMark.positionLeft = tLifted + tSide;
			tMark.positionRight = tLifted - tSide;
			if(tLast.lastIndex == -1)
			{
				tLast.positionLeft = tLast.position + aNormal * cGroundOffset + tSide;
				tLast.positionRight = tLast.position + aNormal * cGroundOffset - tSide;
			}
		}
		
		int tIndex = pMarkCount % cMaxMarks;
		pMarks[tIndex] = tMark;
		pMarkCount++;
		pUpdated = true;
		return tIndex;
	}
	
	/// <summary>
	/// Rebuilds the mesh when sections were added: one quad for each section joined to another.
	/// </summary>
	void LateUpdate()
	{
		if(!pUpdated)
		{
			return;
		}
		pUpdated = false;
		
		List<Vector3> tVertices = new List<Vector3>();
		List<Color> tColors = new List<Color>();
		List<Vector2> tUvs = new List<Vector2>();
		List<int> tTriangles = new List<int>();
		foreach(MarkSection tMark in pMarks)
		{
			if(tMark == null || tMark.lastIndex == -1)
			{
				continue;
			}
			MarkSection tLast = pMarks[tMark.lastIndex];
			int tFirst = tVertices.Count;
			tVertices.AddRange(new Vector3[] { tLast.positionLeft, tLast.positionRight, tMark.positionLeft, tMark.positionRight });
			tColors.AddRange(new Color[] { new Color(0, 0, 0, tLast.intensity), new Color(0, 0, 0, tLast.intensity), new Color(0, 0, 0, tMark.intensity), new Color(0, 0, 0, tMark.intensity) });
			tUvs.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) });
			tTriangles.AddRange(new int[] { tFirst, tFirst + 2, tFirst + 1, tFirst + 2, tFirst + 3, tFirst + 1 });
		}
		
		Mesh tMesh = GetComponent<MeshFilter>().mesh;
		tMesh.vertices = tVertices.ToArray();
		tMesh.colors = tColors.ToArray();
		tMesh.uv = tUvs.ToArray();
		tMesh.triangles = tTriangles.ToArray();
	}
}
