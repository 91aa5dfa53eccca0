// Stand-in for the engine's AudioSource (UnityEngine): holds its settings and whether it is playing
// (a clip that does not loop stops after its length, in unscaled time). Nothing is heard;
// StandIn.AudioRecord reports each Play, PlayOneShot and Stop.
using StandIn;

namespace UnityEngine {
	public class AudioSource : Behaviour {
		bool playing;
		float startedAt;
		float startOffset;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float dopplerLevel { get; set; } = 1f;

		// Playback position in seconds; setting it while playing seeks.
		public float time {
			get { return playing ? Elapsed() : startOffset; }
			set {
				startOffset = value;
				startedAt = Time.unscaledTime;
			}
		}

		public bool isPlaying {
			get { return playing && clip != null && (loop || Elapsed() < clip.length); }
		}

		float Elapsed() {
			float t = startOffset + Time.unscaledTime - startedAt;
			return loop && clip != null && clip.length > 0f ? t % clip.length : t;
		}

		public void Play() {
			playing = clip != null;
			startedAt = Time.unscaledTime;
			AudioRecord.Raise(this, "Play", clip, volume);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale) {
			AudioRecord.Raise(this, "PlayOneShot", clip, volume * volumeScale);
		}

		public void Stop() {
			playing = false;
			startOffset = 0f;
			AudioRecord.Raise(this, "Stop", clip, volume);
		}
	}

	public class AudioReverbFilter : Behaviour {
		public float room { get; set; }
		public float roomHF { get; set; }
		public float roomLF { get; set; }
		public float decayTime { get; set; }
		public float decayHFRatio { get; set; }
		public float reflectionsLevel { get; set; }
		public float reflectionsDelay { get; set; }
		public float reverbLevel { get; set; }
		public float reverbDelay { get; set; }
		public float hfReference { get; set; }
		public float lfReference { get; set; }
		public float diffusion { get; set; }
		public float density { get; set; }
		public float dryLevel { get; set; }
	}
}

namespace StandIn {
	public static class AudioRecord {
		// Raised on each AudioSource Play, PlayOneShot or Stop: the source, the call's name, the
		// clip and the volume it would play at.
		public static event System.Action<UnityEngine.AudioSource, string, UnityEngine.AudioClip, float> Called;

		internal static void Raise(UnityEngine.AudioSource source, string call, UnityEngine.AudioClip clip, float volume) {
			System.Action<UnityEngine.AudioSource, string, UnityEngine.AudioClip, float> handler = Called;
			if (handler != null) {
				handler(source, call, clip, volume);
			}
		}
	}
}
