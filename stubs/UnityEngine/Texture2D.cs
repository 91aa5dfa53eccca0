// Stand-in for the engine's Texture2D (UnityEngine): a Color buffer (rows from the bottom, as in the
// engine) with pixel reads and writes, PNG encoding and PNG loading. Nothing is ever drawn, so
// ReadPixels leaves the buffer as it is.
using System;
using StandIn;

namespace UnityEngine {
	public class Texture2D : Texture {
		Color[] pixels;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
			m_Width = width;
			m_Height = height;
			format = textureFormat;
			pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		// Coordinates outside the texture wrap around (the engine's default Repeat mode).
		public Color GetPixel(int x, int y) {
			return pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		}

		public Color GetPixelBilinear(float u, float v) {
			float fx = u * m_Width - 0.5f;
			float fy = v * m_Height - 0.5f;
			int x0 = Mathf.FloorToInt(fx);
			int y0 = Mathf.FloorToInt(fy);
			float tx = fx - x0;
			float ty = fy - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Color.Lerp(bottom, top, ty);
		}

		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && x < m_Width && y >= 0 && y < m_Height) {
				pixels[y * m_Width + x] = color;
			}
		}

		public void SetPixels(Color[] colors) {
			if (colors.Length < pixels.Length) {
				throw new ArgumentException("Array size must be at least width*height");
			}
			Array.Copy(colors, pixels, pixels.Length);
		}

		public void Apply() {
		}

		public void ReadPixels(Rect source, int destX, int destY) {
		}

		public byte[] EncodeToPNG() {
			return Png.Encode(m_Width, m_Height, pixels);
		}

		// Takes the PNG's size; a PNG the stand-in cannot decode leaves the pixels clear.
		public bool LoadImage(byte[] data) {
			int w, h;
			Color[] decoded;
			if (!Png.Decode(data, out w, out h, out decoded)) {
				return false;
			}
			m_Width = w;
			m_Height = h;
			pixels = decoded ?? new Color[w * h];
			return true;
		}

		static int Wrap(int i, int size) {
			i %= size;
			return i < 0 ? i + size : i;
		}
	}
}
