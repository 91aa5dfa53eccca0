using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using ZalsaRix.Fbx;

/// <summary>
/// Draws one geometry of a VisualObject that is not drawn by a VO collection (canvas models,
/// platforms, paint, prefabs...): its own mesh and renderer on a child of the object, with the
/// materials of its material set, per-object recolouring and the vertex animation the geometry has
/// cached. The default materials are the set's materials after SetDynamicProperties; fade,
/// desaturated and dirty looks are copies made from them.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshController : MonoBehaviour
{
	/// <summary>
	/// Set before a deferred Destroy, so loops over an object's controllers skip this one until it
	/// is gone.
	/// </summary>
	public bool destroyed;
	public MeshRenderer meshRenderer;
	public event Action OnAnimationFinished;

	MeshFilter meshFilter;
	Mesh mesh;
	Geometry geometry;
	VisualObject vo;
	Material[] defaultMaterials;
	Material[] dirtyMaterials;
	float dirtyness;
	Vector3 baseScale = Vector3.one;
	Vector3 basePosition;

	// The animation playing (a clone this controller owns), its clock and its progress.
	AnimationData animation;
	float time;
	float blendTime;
	float pause;
	int cyclesDone;
	bool finished;

	// Read here rather than in Awake, which an inactive parent would hold back.
	void FindComponents()
	{
		meshFilter = GetComponent<MeshFilter>();
		meshRenderer = GetComponent<MeshRenderer>();
	}

	void OnDestroy()
	{
		if (geometry != null) {
			Destroy(mesh);
		}
		DestroyDirtyMaterials();
		if (animation != null) {
			animation.ReturnToPool();
			animation = null;
		}
	}

	public void SetVisualObject(VisualObject vo)
	{
		this.vo = vo;
	}

	/// <summary>
	/// For a prefab's mesh: the mesh and materials it came with are the defaults.
	/// </summary>
	public void SetupPrefab()
	{
		FindComponents();
		mesh = meshFilter.sharedMesh;
		defaultMaterials = meshRenderer.sharedMaterials;
	}

	/// <summary>
	/// The geometry's vertices are in model space; the child is placed at the model offset and
	/// takes the spec's scale, offset included, as FBXSpec's angle-zero bounds do.
	/// </summary>
	public void AssignMeshData(Geometry g, Vector3 modelOffset, Vector3 scaleVector, bool useCanvasRenderer, Material[] materials)
	{
		FindComponents();
		geometry = g;
		name = g.name;
		gameObject.layer = transform.parent.gameObject.layer;
		basePosition = Vector3.Scale(modelOffset, scaleVector);
		baseScale = scaleVector;
		transform.localPosition = basePosition;
		transform.localRotation = Quaternion.identity;
		transform.localScale = baseScale;

		mesh = new Mesh();
		mesh.name = g.name;
		mesh.SetVertices(g.vertices, 0, g.vertices.Length);
		if (g.uv != null) {
			mesh.SetUVs(0, new List<Vector2>(g.uv));
		}
		if (g.normals != null) {
			mesh.SetNormals(new List<Vector3>(g.normals));
		}
		// One submesh per material; with several materials each triangle goes to its material's.
		int materialCount = materials == null ? 1 : Mathf.Max(materials.Length, 1);
		mesh.subMeshCount = materialCount;
		if (materialCount == 1 || g.materialIndex == null) {
			mesh.SetTriangles(new List<int>(g.triangles), 0, true);
		} else {
			var trianglesByMaterial = new List<int>[materialCount];
			for (int i = 0; i < materialCount; i++) {
				trianglesByMaterial[i] = new List<int>();
			}
			for (int t = 0; t < g.materialIndex.Length; t++) {
				var list = trianglesByMaterial[Mathf.Clamp(g.materialIndex[t], 0, materialCount - 1)];
				list.Add(g.triangles[t * 3]);
				list.Add(g.triangles[t * 3 + 1]);
				list.Add(g.triangles[t * 3 + 2]);
			}
			for (int i = 0; i < materialCount; i++) {
				mesh.SetTriangles(trianglesByMaterial[i], i, true);
			}
		}
		meshFilter.sharedMesh = mesh;

		// A null set marks a geometry that is not drawn (colliders and the like).
		defaultMaterials = materials == null ? new Material[0] : (Material[])materials.Clone();
		meshRenderer.enabled = materials != null;
		meshRenderer.sharedMaterials = defaultMaterials;
		meshRenderer.shadowCastingMode = g.castsShadows && !useCanvasRenderer ? ShadowCastingMode.On : ShadowCastingMode.Off;
	}

	/// <summary>
	/// The world-space box around the mesh as it is now placed.
	/// </summary>
	public Bounds GetBounds()
	{
		Vector3[] vertices = mesh == null ? new Vector3[0] : mesh.vertices;
		if (vertices.Length == 0) {
			return new Bounds(transform.position, Vector3.zero);
		}
		Bounds b = new Bounds(transform.TransformPoint(vertices[0]), Vector3.zero);
		for (int i = 1; i < vertices.Length; i++) {
			b.Encapsulate(transform.TransformPoint(vertices[i]));
		}
		return b;
	}

	public void SetShadowsActive(bool value)
	{
		meshRenderer.shadowCastingMode = value && (geometry == null || geometry.castsShadows) ? ShadowCastingMode.On : ShadowCastingMode.Off;
	}

	public void SetSize(float size)
	{
		transform.localScale = baseScale * size;
	}

	public void SetScaleTransform(FBXSpec.ScaleTransform scaleTransform, float size)
	{
		transform.localPosition = basePosition + scaleTransform.linearTransform * size + scaleTransform.constantTransform;
		transform.localEulerAngles = scaleTransform.constantEuler;
	}

	/// <summary>
	/// Recolours from the base materials (shifts never stack); identity props give the base
	/// materials back.
	/// </summary>
	public void SetDynamicProperties(float hueShift, string mainTex, string patternTex, float desaturation)
	{
		if (defaultMaterials == null) {
			return;
		}
		MeshStore meshStore = Backbone.instance.meshStore;
		bool identity = hueShift == 0 && mainTex == null && patternTex == null && desaturation == 0f;
		bool showingDefaults = SameMaterials(meshRenderer.sharedMaterials, dirtyMaterials ?? defaultMaterials);
		for (int i = 0; i < defaultMaterials.Length; i++) {
			if (defaultMaterials[i] == null) {
				continue;
			}
			Material baseMaterial = meshStore.GetDynamicPropsOfMaterial(defaultMaterials[i]).material;
			defaultMaterials[i] = identity ? baseMaterial : meshStore.GetDynamicMaterial(baseMaterial, hueShift, mainTex, patternTex, desaturation);
		}
		if (dirtyness != 0) {
			SetDirtyness(dirtyness);
		} else if (showingDefaults) {
			meshRenderer.sharedMaterials = defaultMaterials;
		}
	}

	public void SetDirtyness(float dirtyness)
	{
		this.dirtyness = dirtyness;
		DestroyDirtyMaterials();
		if (dirtyness != 0) {
			dirtyMaterials = new Material[defaultMaterials.Length];
			for (int i = 0; i < defaultMaterials.Length; i++) {
				if (defaultMaterials[i] != null) {
					dirtyMaterials[i] = new Material(defaultMaterials[i]);
					dirtyMaterials[i].SetFloat("_Dirtyness", dirtyness);
				}
			}
			meshRenderer.sharedMaterials = dirtyMaterials;
		} else {
			meshRenderer.sharedMaterials = defaultMaterials;
		}
	}

	void DestroyDirtyMaterials()
	{
		if (dirtyMaterials != null) {
			foreach (Material m in dirtyMaterials) {
				if (m != null) {
					Destroy(m);
				}
			}
			dirtyMaterials = null;
		}
	}

	/// <summary>
	/// Fade copies of the current look, each with the alpha it fades from; the fade destroys them.
	/// </summary>
	public void SwitchToFadeMaterials(HashSet<FadeManager.MaterialValue> fadeMats)
	{
		Material[] current = meshRenderer.sharedMaterials;
		for (int i = 0; i < current.Length; i++) {
			if (current[i] != null) {
				Material fade = new Material(current[i]);
				fadeMats.Add(new FadeManager.MaterialValue(fade, current[i].color.a));
				current[i] = fade;
			}
		}
		meshRenderer.sharedMaterials = current;
	}

	/// <summary>
	/// Desaturated copies of the defaults; the object keeps them in tempMaterials and destroys them.
	/// </summary>
	public void SwitchToDesaturatedMaterial(HashSet<Material> tempMaterials, bool usingCanvasRenderer)
	{
		Material[] desaturated = new Material[defaultMaterials.Length];
		for (int i = 0; i < defaultMaterials.Length; i++) {
			if (defaultMaterials[i] != null) {
				desaturated[i] = new Material(defaultMaterials[i]);
				desaturated[i].SetFloat("_Desaturation", 1f);
				tempMaterials.Add(desaturated[i]);
			}
		}
		meshRenderer.sharedMaterials = desaturated;
	}

	public void SwitchToDefaultMaterials(bool usingCanvasRenderer)
	{
		meshRenderer.sharedMaterials = dirtyMaterials ?? defaultMaterials;
	}

	static bool SameMaterials(Material[] a, Material[] b)
	{
		if (a.Length != b.Length) {
			return false;
		}
		for (int i = 0; i < a.Length; i++) {
			if (a[i] != (object)b[i]) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Starts an animation (a copy is kept; the caller returns the data). Null stops animating and
	/// shows the unanimated mesh.
	/// </summary>
	public void DoAnimation(AnimationData animationData)
	{
		if (animation != null) {
			animation.ReturnToPool();
			animation = null;
		}
		time = 0f;
		blendTime = 0f;
		cyclesDone = 0;
		finished = false;
		pause = 0f;
		if (animationData == null || animationData.fbxAnimationId == null) {
			ShowVertices(geometry == null ? null : geometry.vertices);
			return;
		}
		animation = animationData.Clone();
		pause = animation.pauseAtBeg;
		if (animation.randomPauseAtBegMax > 0) {
			pause += UnityEngine.Random.Range(animation.randomPauseAtBegMin, animation.randomPauseAtBegMax);
		}
		UpdateAnimation(0f);
	}

	/// <summary>
	/// Advances the clock by this frame's time (times timeFactor and the speed) unless the game is
	/// paused, and shows the frame.
	/// </summary>
	public void UpdateAnimation(float timeFactor)
	{
		if (animation == null || geometry == null || destroyed) {
			return;
		}
		if (!animation.ignorePause && ModelThread.IsPausedOrInMenu()) {
			timeFactor = 0f;
		}
		float delta = Time.deltaTime * timeFactor;
		if (animation.firstFrame || finished) {
			delta = 0f;
		} else if (pause > 0) {
			pause -= delta;
			delta = 0f;
		}
		time += delta * animation.speed;
		blendTime += delta * animation.blendSpeed;

		float length = geometry.GetAnimationLength(animation.fbxAnimationId, 1f);
		float cycleLength = animation.forwardAndReverse ? length * 2 : length;
		if (!finished && cycleLength > 0 && time >= cycleLength) {
			if (animation.cycles == 0) {
				time %= cycleLength;
			} else {
				cyclesDone++;
				time -= cycleLength;
				pause = animation.pauseOnCycle;
				if (animation.randomPauseOnCycleMax > 0) {
					pause += UnityEngine.Random.Range(animation.randomPauseOnCycleMin, animation.randomPauseOnCycleMax);
				}
				if (cyclesDone >= animation.cycles) {
					Finish(cycleLength);
					return;
				}
			}
		}
		float animationTime = animation.forwardAndReverse && time > length ? cycleLength - time : time;
		ShowFrame(animation.fbxAnimationId, Mathf.Clamp(animationTime, 0f, Mathf.Max(length - Geometry.FrameLength, 0f)));
	}

	void Finish(float cycleLength)
	{
		string returnTo = animation.returnTo;
		if (returnTo != null && geometry.animOrderByName != null && geometry.IsAnimationExists(returnTo)) {
			AnimationData next = AnimationData.Create(returnTo);
			next.fbxAnimationId = returnTo;
			next.speed = animation.speed;
			next.ignorePause = animation.ignorePause;
			DoAnimation(next);
			next.ReturnToPool();
		} else {
			// Holds the end pose: the last frame, or the first again after a forward-and-reverse.
			finished = true;
			time = animation.forwardAndReverse ? 0f : cycleLength - Geometry.FrameLength;
			ShowFrame(animation.fbxAnimationId, Mathf.Max(time, 0f));
		}
		if (OnAnimationFinished != null) {
			OnAnimationFinished();
		}
	}

	void ShowFrame(string animationId, float animationTime)
	{
		Vector3[] vertices = geometry.GetVerticesForAnimationAndTime(animationId, animationTime, animation.cycles != 0);
		if (animation.blendFbxId != null && geometry.animOrderByName != null && geometry.animOrderByName.ContainsKey(animation.blendFbxId)) {
			float blendLength = geometry.GetAnimationLength(animation.blendFbxId, 1f);
			float weight = animation.blend;
			if (animation.blendInOut) {
				// In and out once over the period: 0, up to 1 halfway, and back to 0.
				float period = animation.blendPeriod > 0 ? animation.blendPeriod : blendLength / Mathf.Max(animation.blendSpeed, 0.0001f);
				float phase = Mathf.Clamp01((animation.useBlendedTime ? time / Mathf.Max(animation.speed, 0.0001f) : blendTime / Mathf.Max(animation.blendSpeed, 0.0001f)) / Mathf.Max(period, 0.0001f));
				weight = Mathf.Sin(phase * Mathf.PI);
			}
			float blendClock = animation.useBlendedTime ? time : blendTime;
			Vector3[] blendVertices = geometry.GetVerticesForAnimationAndTime(animation.blendFbxId, blendLength > 0 ? blendClock % blendLength : 0f, false);
			if (weight > 0 && blendVertices.Length == vertices.Length) {
				Vector3[] mixed = new Vector3[vertices.Length];
				for (int i = 0; i < mixed.Length; i++) {
					mixed[i] = Vector3.Lerp(vertices[i], blendVertices[i], weight);
				}
				vertices = mixed;
			}
		}
		ShowVertices(vertices);
	}

	void ShowVertices(Vector3[] vertices)
	{
		if (vertices != null && mesh != null && geometry != null) {
			mesh.SetVertices(vertices, 0, vertices.Length);
		}
	}
}
