// Stand-in for the engine's web requests (UnityEngine.Networking): UnityWebRequest and the texture
// and audio-clip requests and handlers the game uses to load its own files. Only file:// URIs are
// served: the file is read when the request is sent, and the operation is done at once. Any other
// URI, or a missing file, is a connection error.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking {
	public class UnityWebRequest : IDisposable {
		internal byte[] data;

		internal UnityWebRequest(string url) {
			this.url = url;
		}

		public string url { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return false; } }
		public string error { get; private set; }

		public UnityWebRequestAsyncOperation SendWebRequest() {
			try {
				Uri uri = new Uri(url);
				if (!uri.IsFile) {
					throw new IOException("not a file:// URI");
				}
				data = File.ReadAllBytes(uri.LocalPath);
			} catch (Exception e) when (e is IOException || e is UriFormatException || e is UnauthorizedAccessException) {
				isNetworkError = true;
				error = "Cannot connect to destination host";
			}
			isDone = true;
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation(this);
			op.isDone = true;
			return op;
		}

		public void Dispose() {
			data = null;
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) {
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; private set; }
	}

	public static class UnityWebRequestTexture {
		public static UnityWebRequest GetTexture(string uri) {
			return new UnityWebRequest(uri);
		}
	}

	public static class UnityWebRequestMultimedia {
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) {
			return new UnityWebRequest(uri);
		}
	}

	public static class DownloadHandlerTexture {
		public static Texture2D GetContent(UnityWebRequest www) {
			Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, true);
			if (www.data == null || !tex.LoadImage(www.data)) {
				throw new InvalidOperationException("Failed to decode texture from " + www.url);
			}
			return tex;
		}
	}

	// The clip keeps only its length, read from the WAV or Ogg Vorbis headers (0 if unreadable).
	public static class DownloadHandlerAudioClip {
		public static AudioClip GetContent(UnityWebRequest www) {
			if (www.data == null) {
				throw new InvalidOperationException("Cannot get content from an unsuccessful request: " + www.url);
			}
			return new AudioClip("", Length(www.data));
		}

		static float Length(byte[] d) {
			if (d.Length >= 12 && Tag(d, 0) == "RIFF" && Tag(d, 8) == "WAVE") {
				int byteRate = 0;
				for (int p = 12; p + 8 <= d.Length; ) {
					int size = BitConverter.ToInt32(d, p + 4);
					if (Tag(d, p) == "fmt " && p + 20 <= d.Length) {
						byteRate = BitConverter.ToInt32(d, p + 16);
					} else if (Tag(d, p) == "data") {
						return byteRate > 0 ? size / (float)byteRate : 0f;
					}
					if (size < 0) {
						break;
					}
					p += 8 + size + (size & 1);
				}
				return 0f;
			}
			if (d.Length >= 58 && Tag(d, 0) == "OggS" && Encoding.ASCII.GetString(d, 29, 6) == "vorbis") {
				// The identification header gives the sample rate; the last page's granule
				// position is the total sample count.
				int rate = BitConverter.ToInt32(d, 40);
				for (int p = d.Length - 27; p >= 0; p--) {
					if (Tag(d, p) == "OggS") {
						long samples = BitConverter.ToInt64(d, p + 6);
						return rate > 0 && samples > 0 ? samples / (float)rate : 0f;
					}
				}
			}
			return 0f;
		}

		static string Tag(byte[] d, int p) {
			return Encoding.ASCII.GetString(d, p, 4);
		}
	}
}
