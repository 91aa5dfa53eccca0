/*
 * Positions the attached object locally: its z moves back with zoom, and it sits at the origin in
 * first person.
 */
using UnityEngine;

public class CameraListener : MonoBehaviour {

	float maxDistance = -1;

	public void UpdateZoomLevel(float zoomFactor) {
		// -1 marks the parameter as unread, so it is fetched once.
		if (maxDistance == -1)
			maxDistance = SingletonPrefab<Backbone>.instance.store.parameters.listenerMaxHoverHeight;
		this.transform.localPosition = new Vector3(0, 0, 100 - maxDistance * zoomFactor / 20f);
	}

	internal void SetFirstPerson() {
		this.transform.localPosition = Vector3.zero;
	}
}
