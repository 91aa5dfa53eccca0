using UnityEngine;

/// <summary>
/// Base of the scene's own MonoBehaviours (camera, resources), with the same backbone shortcut
/// UIObject gives the UI.
/// </summary>
public class BaseGameObject : MonoBehaviour
{
	protected Backbone backbone {
		get { return Backbone.instance; }
	}
}
