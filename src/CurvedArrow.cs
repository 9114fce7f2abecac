/*
 * Builds a flat arrow mesh in the XY plane, an arc from startAngle to endAngle ending in a
 * triangular head, and rebuilds it in edit and play mode on enable or when either angle changes.
 * The arc body stops short of endAngle by the angle the head spans, and the head fills the rest up
 * to endAngle. Every triangle is added again with reversed winding so both faces render.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class CurvedArrow : MonoBehaviour 
{
	[Range(0f, 360f)] public int startAngle;
	[Range(0f, 360f)] public int endAngle;
	[Range(0.1f, 10f)] public float radius;
	[Range(0.01f, 10f)] public float thickness = 0.1f;
	[Range(1f, 5f)] public float headSize = 2f;

	public Material material;

	MeshFilter _meshFilter;
	MeshRenderer _meshRenderer;

	/// <summary>
	/// These are the angles of the last build, which Update compares against; radius, thickness and
	/// headSize are not tracked, so changing them needs OnEnable or a call to Refresh.
	/// </summary>
	int _prevStartAngle;
	int _prevEndAngle;

	void Update()
	{
		if((_prevStartAngle != startAngle) || (_prevEndAngle != endAngle))
		{
			Refresh();
		}
	}

	void OnEnable()
	{
		Refresh();
	}

	MeshFilter GetMeshFilter()
	{
		if(_meshFilter == null)
		{
			_meshFilter = GetComponent<MeshFilter>();
		}
		if(_meshFilter == null)
		{
			_meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		return _meshFilter;
	}

	MeshRenderer GetMeshRenderer()
	{
		if(_meshRenderer == null)
		{
			_meshRenderer = GetComponent<MeshRenderer>();
		}
		if(_meshRenderer == null)
		{
			_meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		return _meshRenderer;
	}

	Mesh GenerateMesh()
	{
		Vector3 GetPoint(float angle)
		{
			return new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f);
		}

		// Converts the head length (headSize times thickness) into degrees of arc, as arc length
		// over circumference times 360. Example: radius 1, thickness 0.1, headSize 2 gives 0.2 /
		// 6.283 × 360, about 11.46°.
		float addedAngles = 360f * (headSize * thickness) / (Mathf.PI * 2f * radius);
		// Pulls the body's end back toward the start; equal angles take the plus branch.
		float realEndAngleNoHead = startAngle < endAngle ? endAngle - addedAngles : endAngle + addedAngles;

		var vertices = new List<Vector3>();
		var indices = new List<int>();

		// build main arc
		int amountOfPoints = Mathf.Clamp(Mathf.FloorToInt(Mathf.Abs(realEndAngleNoHead - startAngle) / 5f), 2, 64);
		// Uses one point per 5° of body arc, clamped to between 2 and 64. Example: 0° to 90° with
		// an 11.46° head gives 78.54 / 5, floored to 15 points.
		for(int i = 0; i < amountOfPoints; i++)
		{
			var point = GetPoint(Mathf.Lerp(startAngle, realEndAngleNoHead, i / (amountOfPoints - 1f)));
			var vertexOffset = vertices.Count;
			// Each point adds an inner vertex at an even index and an outer vertex at the
			// following odd index.
			vertices.Add(point * (radius - thickness / 2f));
			vertices.Add(point * (radius + thickness / 2f));
			if(i > 0)
			{
				// These two triangles fill the quad between the previous pair (offset-2 inner,
				// offset-1 outer) and the current pair.
				indices.Add(vertexOffset + 1);
				indices.Add(vertexOffset - 1);
				indices.Add(vertexOffset - 2);
				indices.Add(vertexOffset);
				indices.Add(vertexOffset + 1);
				indices.Add(vertexOffset - 2);
			}
		}

		// add head
		var headVertexOffset = vertices.Count;
		// The head's base is headSize times wider than the body, and its tip sits at endAngle on
		// the centre radius.
		vertices.Add(GetPoint(realEndAngleNoHead) * (radius - headSize * thickness / 2f));
		vertices.Add(GetPoint(endAngle) * radius);
		vertices.Add(GetPoint(realEndAngleNoHead) * (radius + headSize * thickness / 2f));
		// Three triangles join the last body pair to the tip and to the wider head base on each
		// side.
		indices.Add(headVertexOffset - 2);
		indices.Add(headVertexOffset);
		indices.Add(headVertexOffset + 1);
		indices.Add(headVertexOffset - 2);
		indices.Add(headVertexOffset + 1);
		indices.Add(headVertexOffset - 1);
		indices.Add(headVertexOffset - 1);
		indices.Add(headVertexOffset + 1);
		indices.Add(headVertexOffset + 2);

		// reversed triangles for the backface
		var indicesReversed = new List<int>(indices);
		// Reversing the whole index list flips the winding of every triangle, which gives the back
		// face.
		indicesReversed.Reverse();

		return new Mesh
		{
			vertices = vertices.ToArray(),
			triangles = indices.Concat(indicesReversed).ToArray()
		};
	}

	internal void Refresh()
	{
		// Meshes are not collected: the one that the last refresh built is destroyed.
		Mesh previousMesh = GetMeshFilter().mesh;
		// The new mesh is assigned before the old one is destroyed, so the filter never points at
		// a destroyed mesh.
		GetMeshFilter().mesh = GenerateMesh();
		if (previousMesh != null)
			DestroyImmediate(previousMesh);
		GetMeshRenderer().material = material;
		// Recording the angles stops Update from rebuilding again on the next frame.
		_prevStartAngle = startAngle;
		_prevEndAngle = endAngle;
	}
}
