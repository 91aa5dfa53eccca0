// Stand-in for the engine's Camera (UnityEngine): the settings the game reads and writes, and the
// engine's projection math from the camera's Transform (perspective and orthographic), which mouse
// picking relies on. Render does nothing.
namespace UnityEngine {
	public class Camera : Behaviour {
		const float NearClipPlane = 0.3f;

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;

		public int pixelWidth {
			get { return Mathf.RoundToInt((targetTexture != null ? targetTexture.width : Screen.width) * rect.width); }
		}

		public int pixelHeight {
			get { return Mathf.RoundToInt((targetTexture != null ? targetTexture.height : Screen.height) * rect.height); }
		}

		float aspect {
			get {
				int h = pixelHeight;
				return h > 0 ? pixelWidth / (float)h : 1f;
			}
		}

		// Half the view's height at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight {
			get { return orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); }
		}

		// As in the engine: settings, position, rotation and layer all come from the other camera.
		public void CopyFrom(Camera other) {
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			fieldOfView = other.fieldOfView;
			depth = other.depth;
			rect = other.rect;
			targetTexture = other.targetTexture;
			backgroundColor = other.backgroundColor;
			clearFlags = other.clearFlags;
			cullingMask = other.cullingMask;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		public void Render() {
		}

		public void RenderWithShader(Shader shader, string replacementTag) {
		}

		// The ray starts on the near clip plane; position.z is ignored.
		public Ray ViewportPointToRay(Vector3 position) {
			float h = HalfHeight;
			Vector3 local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, 1f);
			Quaternion rotation = transform.rotation;
			Vector3 eye = transform.position;
			if (orthographic) {
				local.z = NearClipPlane;
				return new Ray(eye + rotation * local, rotation * Vector3.forward);
			}
			return new Ray(eye + rotation * (local * NearClipPlane), rotation * local);
		}

		// z is the distance in front of the camera, in world units.
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight;
			float scale = orthographic ? 1f : local.z;
			return new Vector3(local.x / (scale * h * aspect) * 0.5f + 0.5f, local.y / (scale * h) * 0.5f + 0.5f, local.z);
		}
	}
}
