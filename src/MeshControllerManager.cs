using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the visual objects that animate or move all the time. World objects are checked against
/// the camera each frame in a game (GameScene.UpdateValues): those out of view, or too small at the
/// current zoom, are set off screen and skipped; the others play their animation. The models shown
/// in the UI play in every frame, menu included.
/// </summary>
public class MeshControllerManager : MonoBehaviour
{
	List<VisualObject> visualObjects = new List<VisualObject>();
	HashSet<VisualObject> visualObjectSet = new HashSet<VisualObject>();
	List<VisualObject> visualObjectsUI = new List<VisualObject>();

	public void AddVisualObject(VisualObject vo)
	{
		if (visualObjectSet.Add(vo)) {
			visualObjects.Add(vo);
		}
	}

	public void RemoveVisualObject(VisualObject vo)
	{
		if (visualObjectSet.Remove(vo)) {
			visualObjects.Remove(vo);
		}
	}

	public void AddVisualObjectUI(VisualObject vo)
	{
		if (!visualObjectsUI.Contains(vo)) {
			visualObjectsUI.Add(vo);
		}
	}

	public void RemoveVisualObjectUI(VisualObject vo)
	{
		visualObjectsUI.Remove(vo);
	}

	void Update()
	{
		for (int i = 0; i < visualObjectsUI.Count; i++) {
			VisualObject vo = visualObjectsUI[i];
			if (vo != null && vo.gameObject.activeInHierarchy) {
				vo.ManualUpdateAnimated();
			}
		}
	}

	/// <summary>
	/// In the walking view only objects that may be hidden there are culled by view; from above,
	/// objects that may be hidden when zoomed out also go below the camera's size threshold.
	/// </summary>
	public void UpdateVisualObjects()
	{
		CameraControl camera = Backbone.instance.worldCamera;
		for (int i = 0; i < visualObjects.Count; i++) {
			VisualObject vo = visualObjects[i];
			if (vo == null || !vo.gameObject.activeInHierarchy) {
				continue;
			}
			bool onScreen;
			if (vo.alwaysVisible || camera == null) {
				onScreen = true;
			} else if (camera.mouseLook) {
				onScreen = !vo.canBeHidden1stPerson || camera.IsInView(vo.transform.position);
			} else {
				onScreen = camera.IsInView(vo.transform.position) && !(vo.canBeHiddenIfZoomedOut && camera.IsZoomedOutLOD(vo.GetRoughSize()));
			}
			vo.SetOnScreen(onScreen);
			if (onScreen) {
				vo.ManualUpdateAnimated();
			}
		}
	}
}
