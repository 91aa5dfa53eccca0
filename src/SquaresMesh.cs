/*
 * Builds a flat mesh of coloured squares. SetEstimatedMaxSquares must run before StartMesh or
 * AddSquare, because it fills the buffer fields, which start null. StartMesh empties the buffers,
 * each AddSquare call appends one quad, and FinishMesh pushes the buffers to the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class SquaresMesh : ManualMesh {
	List<Vector3> vertices;
	List<Vector2> uv;
	List<Color> colors;
	List<int> triangles;

	void Start(){
		if(!HasMaterial ()){
			SetMaterial(SingletonPrefab<Backbone>.instance.resourceManager.materialByName["ZoneMaterial"]); //use the same as the editor
		}
	}
	
	internal void SetEstimatedMaxSquares (int v)
	{
		// Each square needs four vertices, UVs and colours and six triangle indices, hence v*4 and
		// v*6.
		vertices = GetVertexBuffer(v * 4);
		uv = GetUVBuffer(v * 4);
		colors = GetColorBuffer(v * 4);
		triangles = GetTriangleBuffer(v * 6);
	}
	
	public void StartMesh(){
		vertices.Clear ();
		uv.Clear ();
		colors.Clear ();
		triangles.Clear ();
	}
	
	/// <summary>
	/// Corners lie in the x–z plane at height y; e.g. c=(2,3), width 1 gives x 1.5–2.5 and z
	/// 2.5–3.5; start is the vertex count before this call, so indices stay valid across squares.
	/// </summary>
	public void AddSquare(Coord c, float width, float y, Color color){
		int start = vertices.Count;
		vertices.Add(new Vector3(c.x - width/2, y, c.y - width/2));
		vertices.Add(new Vector3(c.x - width/2, y, c.y + width/2));
		vertices.Add(new Vector3(c.x + width/2, y, c.y + width/2));
		vertices.Add(new Vector3(c.x + width/2, y, c.y - width/2));
		
		uv.Add (new Vector2(0,0));
		uv.Add (new Vector2(0,1));
		uv.Add (new Vector2(1,1));
		uv.Add (new Vector2(1,0));
		
		colors.Add (color);
		colors.Add (color);
		colors.Add (color);
		colors.Add (color);
		
		triangles.Add (start);
		triangles.Add (start + 3);
		triangles.Add (start + 2);
		triangles.Add (start);
		triangles.Add (start + 2);
		triangles.Add (start + 1);
	}
	
	public void FinishMesh(){
		UpdateMeshWithBuffers();
	}
	
	public void AddToRenderQueue(int v){
		// new Material copies the shared material, so raising the render queue by v changes only
		// this mesh.
		Material m = new Material (SingletonPrefab<Backbone>.instance.resourceManager.materialByName["ZoneMaterial"]);
		m.renderQueue += v;
		SetMaterial (m);
	}
}
