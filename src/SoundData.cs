using UnityEngine;

/// <summary>
/// A request to play the sound with an id. type names the volume setting it plays under
/// ("interfaceVolume", "atmosphereVolume"...); loop keeps it playing; delay is in seconds; a
/// sound with a worldPos other than zero is positional and isn't played as an interface sound.
/// </summary>
public class SoundData {
	public string id;
	public string type;
	public bool loop;
	public float delay;
	public Vector3 worldPos;

	public static SoundData Create(string id) {
		return new SoundData { id = id };
	}

	public SoundData Type(string type) {
		this.type = type;
		return this;
	}
}
