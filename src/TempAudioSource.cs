using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled AudioSource for a one-shot sound at a place in the world (the point markers' pops).
/// It stays active while its sound plays and deactivates itself afterwards, which is when the pool
/// may hand it out again.
/// </summary>
public class TempAudioSource : MonoBehaviour
{
	static List<TempAudioSource> pool = new List<TempAudioSource>();

	AudioSource audioSource;
	float busyUntil;

	public static TempAudioSource GetTempAudioSource()
	{
		pool.RemoveAll(t => t == null);
		foreach (TempAudioSource t in pool) {
			if (!t.gameObject.activeSelf) {
				t.gameObject.SetActive(true);
				return t;
			}
		}
		GameObject go = new GameObject("TempAudioSource");
		TempAudioSource tempAudioSource = go.AddComponent<TempAudioSource>();
		AudioSource source = go.AddComponent<AudioSource>();
		Parameters parameters = Backbone.instance.store.parameters;
		source.spatialBlend = parameters.worldSoundSpatialBlend;
		source.dopplerLevel = parameters.worldSoundDopplerLevel;
		source.minDistance = parameters.defaultMinDistance;
		source.maxDistance = parameters.defaultMaxDistance;
		source.spread = parameters.spread;
		source.playOnAwake = false;
		tempAudioSource.audioSource = source;
		pool.Add(tempAudioSource);
		return tempAudioSource;
	}

	/// <summary>
	/// The source stays busy until the longest file the sound may pick has played.
	/// </summary>
	public void PlaySound(SoundData data, float volume)
	{
		audioSource.volume = volume;
		data.Type("atmosphereVolume");
		Backbone.instance.soundManager.PlaySoundAtSource(data, audioSource);
		float length = 0f;
		AudioClipData clipData;
		if (Backbone.instance.store.soundById.TryGetValue(data.id, out clipData)) {
			foreach (string file in clipData.files ?? new string[] { clipData.file }) {
				AudioClip clip;
				if (file != null && Backbone.instance.soundManager.clipByFilename.TryGetValue(file, out clip)) {
					length = Mathf.Max(length, clip.length);
				}
			}
		}
		busyUntil = Mathf.Max(busyUntil, Time.time + data.delay + length);
	}

	void Update()
	{
		if (Time.time >= busyUntil) {
			gameObject.SetActive(false);
		}
	}
}
