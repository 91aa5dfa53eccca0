using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The VO collection VOCollectionManager hands out per collection name: it tracks which of its
/// objects are drawn, outlined, greyed out or faded, and with which materials. The stand-in engine
/// draws nothing, so what only shapes the drawn mesh (animation frames, chosen meshes and their
/// textures, copies, special scaling, recolouring, shadows) is accepted and not kept.
/// </summary>
public class HighlightableVOCollection : VOCollection
{
	public void SetShadowDetailLevel(int level)
	{
	}

	public void ShadowSettingUpdated()
	{
	}

	public void InitVO(VisualObject vo, string materialSetId)
	{
		AddVO(vo);
	}

	public void AddVO(VisualObject vo)
	{
		if (vo.gameObject.activeInHierarchy) {
			AddToPass(vo, DrawPass);
		}
	}

	public void RemoveVO(VisualObject vo)
	{
		RemoveFromPass(vo, DrawPass);
		RemoveFromPass(vo, HighlightPass);
		RemoveFromPass(vo, DesaturatedPass);
	}

	/// <summary>
	/// Redraws the object where it now is; an active object that was hidden is drawn again.
	/// </summary>
	public void UpdateVO(VisualObject vo, float timeFactor = 1f, bool forceDraw = false, bool positionOnly = false)
	{
		AddVO(vo);
	}

	public void HideVO(VisualObject vo)
	{
		RemoveFromPass(vo, DrawPass);
	}

	public void HighlightVO(VisualObject vo, int n)
	{
		AddToPass(vo, HighlightPass).outline = n;
	}

	public void UnhighlightVO(VisualObject vo)
	{
		RemoveFromPass(vo, HighlightPass);
	}

	public void SetDesaturated(VisualObject vo, bool value)
	{
		if (value) {
			AddToPass(vo, DesaturatedPass);
		} else {
			RemoveFromPass(vo, DesaturatedPass);
		}
	}

	/// <summary>
	/// The object is drawn with fade copies of its materials, each with the alpha it fades from;
	/// the fade destroys the copies.
	/// </summary>
	public void SwitchToFadeMaterials(VisualObject vo, HashSet<FadeManager.MaterialValue> fadeMats)
	{
		List<Material> fades = new List<Material>();
		foreach (GeometryGroup group in vo.spec.fbx.GetGeometryContainer().GetGeometries()) {
			Material[] materials;
			if (group.g.materialSetById.TryGetValue(ZalsaRix.Fbx.Geometry.Standard, out materials) && materials != null) {
				foreach (Material m in materials) {
					if (m != null) {
						Material fade = new Material(m);
						fadeMats.Add(new FadeManager.MaterialValue(fade, m.color.a));
						fades.Add(fade);
					}
				}
			}
		}
		AddToPass(vo, DrawPass).materials = fades.ToArray();
	}

	public void SwitchToDefaultMaterials(VisualObject vo)
	{
		Info info = vo.myInfos[DrawPass];
		if (info != null) {
			info.materials = null;
		}
		RemoveFromPass(vo, DesaturatedPass);
	}

	public void SetSpecialScaling(VisualObject vo, float size, string[] scaleTheseMeshes, FBXSpec.ScaleTransform scaleTransform)
	{
	}

	public void SelectMeshes(VisualObject vo, FBXSpec.SelectMesh selectMesh, List<int> parameterNumbers, List<int> randomNumbers, List<int> randomTextureNumbers, ObjectData o)
	{
	}

	public void DuplicateMeshes(VisualObject vo, string[] meshNames, float[][] positions, int upTo, bool countFirst)
	{
	}

	public void DoAnimation(VisualObject vo, AnimationData animationData)
	{
	}

	public void SetDynamicPropertiesIfGeometryNameSatisfies(VisualObject vo, Func<string, bool> satisfies, float hueShift, string mainTex, string patternTex, float desaturation)
	{
	}

	public void ClearEverything()
	{
		ClearPasses();
	}
}
