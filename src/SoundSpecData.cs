/// <summary>
/// Plays the spec's sounds from the object's visual object, with the spec's hearing range.
/// </summary>
public class SoundSpecData : ObjectDataChild {
	private SoundSpec spec;

	public override void RegisterCallbacks() {
		o.RegisterDo<string>(this, Events.PlaySound, PlaySound);
		spec = o.GetSpec().sound;
	}

	/// <summary>
	/// Render thread only.
	/// </summary>
	public void PlayPlaceSound(VisualObject vo) {
		PlayAt(vo, spec.placeSound);
	}

	private void PlaySound(string name) {
		string id = spec.GetSoundId(name);
		if (id != null) {
			RenderThread.Do(() => PlayAt(o.GetVisualObject(), id));
		}
	}

	private void PlayAt(VisualObject vo, string id) {
		// An object without a visual, or a spec without this sound, stays silent.
		if (vo == null || id == null) {
			return;
		}
		if (spec.minDistance > 0) {
			vo.audioSource.minDistance = spec.minDistance;
		}
		if (spec.maxDistance > 0) {
			vo.audioSource.maxDistance = spec.maxDistance;
		}
		vo.PlaySound(SoundData.Create(id));
	}
}
