using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI sprites, looked up by name through UIKit.GetSprite. Loaded once from Resources by
/// UIKit.Init.
/// </summary>
public class SpriteList : ScriptableObject {
	public Sprite[] sprites;

	Dictionary<string, Sprite> spriteByName;

	public void Init() {
		spriteByName = new Dictionary<string, Sprite>();
		foreach (Sprite sprite in sprites) {
			spriteByName[sprite.name] = sprite;
		}
	}

	/// <summary>
	/// An unknown name logs an error and gives null.
	/// </summary>
	public Sprite GetSprite(string name) {
		Sprite sprite;
		if (!spriteByName.TryGetValue(name, out sprite)) {
			Debug.LogError("No sprite called " + name);
		}
		return sprite;
	}
}
