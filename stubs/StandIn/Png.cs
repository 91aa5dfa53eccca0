// Part of the engine stand-in (no engine counterpart): the small PNG writer and reader behind
// Texture2D.EncodeToPNG/LoadImage and ScreenCapture. It writes 8-bit RGBA and reads 8-bit,
// non-interlaced grey, RGB, palette and RGBA images; other PNGs only give their size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace StandIn {
	internal static class Png {
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] crcTable;

		// pixels run row by row from the bottom, as in the engine; PNG rows run from the top.
		internal static byte[] Encode(int width, int height, Color[] pixels) {
			byte[] raw = new byte[(width * 4 + 1) * height];
			int o = 0;
			for (int row = 0; row < height; row++) {
				raw[o++] = 0;
				int y = height - 1 - row;
				for (int x = 0; x < width; x++) {
					Color32 c = pixels[y * width + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					raw[o++] = c.a;
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(Signature, 0, Signature.Length);
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", Zlib(raw));
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Returns false when data is not a PNG. Pixels is null when the PNG is one this reader
		// does not decode; the size is still read.
		internal static bool Decode(byte[] data, out int width, out int height, out Color[] pixels) {
			width = height = 0;
			pixels = null;
			if (data == null || data.Length < 33) {
				return false;
			}
			for (int i = 0; i < Signature.Length; i++) {
				if (data[i] != Signature[i]) {
					return false;
				}
			}
			int bitDepth = 0, colorType = 0, interlace = 0;
			byte[] palette = null, transparency = null;
			MemoryStream idat = new MemoryStream();
			int p = 8;
			// Chunk CRCs are never checked here, although the PNG format gives every chunk one, so
			// a chunk with a wrong CRC is read like any other.
			while (p + 8 <= data.Length) {
				int length = (int)ReadBigEndian(data, p);
				string type = Encoding.ASCII.GetString(data, p + 4, 4);
				int start = p + 8;
				if (length < 0 || start + length > data.Length) {
					break;
				}
				if (type == "IHDR") {
					width = (int)ReadBigEndian(data, start);
					height = (int)ReadBigEndian(data, start + 4);
					bitDepth = data[start + 8];
					colorType = data[start + 9];
					interlace = data[start + 12];
				} else if (type == "PLTE") {
					palette = Slice(data, start, length);
				} else if (type == "tRNS") {
					transparency = Slice(data, start, length);
				} else if (type == "IDAT") {
					idat.Write(data, start, length);
				} else if (type == "IEND") {
					break;
				}
				p = start + length + 4;
			}
			if (width <= 0 || height <= 0) {
				return false;
			}
			int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
			if (bitDepth != 8 || interlace != 0 || channels == 0 || (colorType == 3 && palette == null) || idat.Length < 2) {
				return true;
			}
			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];
			try {
				// The two zlib header bytes are skipped unread and the Adler-32 trailer is never
				// checked, so a damaged stream that still inflates is accepted.
				using (DeflateStream inflate = new DeflateStream(new MemoryStream(idat.ToArray(), 2, (int)idat.Length - 2), CompressionMode.Decompress)) {
					int read = 0;
					while (read < raw.Length) {
						int n = inflate.Read(raw, read, raw.Length - read);
						if (n <= 0) {
							return true;
						}
						read += n;
					}
				}
			} catch (InvalidDataException) {
				return true;
			}
			byte[] prev = new byte[stride];
			byte[] cur = new byte[stride];
			Color[] result = new Color[width * height];
			for (int row = 0; row < height; row++) {
				int filter = raw[row * (stride + 1)];
				Buffer.BlockCopy(raw, row * (stride + 1) + 1, cur, 0, stride);
				Unfilter(filter, cur, prev, channels);
				int y = height - 1 - row;
				for (int x = 0; x < width; x++) {
					int i = x * channels;
					byte r, g, b, a = 255;
					if (colorType == 3) {
						int e = cur[i];
						r = palette[e * 3];
						g = palette[e * 3 + 1];
						b = palette[e * 3 + 2];
						if (transparency != null && e < transparency.Length) {
							a = transparency[e];
						}
					} else if (channels <= 2) {
						r = g = b = cur[i];
						if (channels == 2) {
							a = cur[i + 1];
						}
					} else {
						r = cur[i];
						g = cur[i + 1];
						b = cur[i + 2];
						if (channels == 4) {
							a = cur[i + 3];
						}
					}
					result[y * width + x] = new Color32(r, g, b, a);
				}
				byte[] t = prev;
				prev = cur;
				cur = t;
			}
			pixels = result;
			return true;
		}

		static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp) {
			for (int i = 0; i < cur.Length; i++) {
				int left = i >= bpp ? cur[i - bpp] : 0;
				int up = prev[i];
				int upLeft = i >= bpp ? prev[i - bpp] : 0;
				int add;
				switch (filter) {
					case 1: add = left; break;
					case 2: add = up; break;
					case 3: add = (left + up) / 2; break;
					case 4: add = Paeth(left, up, upLeft); break;
					// A filter byte above 4, which the PNG format does not define, is treated as
					// no filter rather than failing the decode.
					default: add = 0; break;
				}
				cur[i] = (byte)(cur[i] + add);
			}
		}

		static int Paeth(int a, int b, int c) {
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static byte[] Zlib(byte[] raw) {
			MemoryStream z = new MemoryStream();
			z.WriteByte(0x78);
			z.WriteByte(0x01);
			using (DeflateStream deflate = new DeflateStream(z, CompressionLevel.Fastest, true)) {
				deflate.Write(raw, 0, raw.Length);
			}
			uint s1 = 1, s2 = 0;
			foreach (byte b in raw) {
				s1 = (s1 + b) % 65521;
				s2 = (s2 + s1) % 65521;
			}
			byte[] adler = new byte[4];
			WriteBigEndian(adler, 0, (s2 << 16) | s1);
			z.Write(adler, 0, 4);
			return z.ToArray();
		}

		static void WriteChunk(Stream s, string type, byte[] body) {
			byte[] head = new byte[8];
			WriteBigEndian(head, 0, (uint)body.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xFFFFFFFF, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFF;
			byte[] tail = new byte[4];
			WriteBigEndian(tail, 0, crc);
			s.Write(tail, 0, 4);
		}

		static uint Crc(uint crc, byte[] buf, int start, int count) {
			if (crcTable == null) {
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) {
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				crcTable = table;
			}
			for (int i = start; i < start + count; i++) {
				crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc;
		}

		static byte[] Slice(byte[] data, int start, int length) {
			byte[] b = new byte[length];
			Buffer.BlockCopy(data, start, b, 0, length);
			return b;
		}

		static uint ReadBigEndian(byte[] b, int i) {
			return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
		}

		static void WriteBigEndian(byte[] b, int i, uint v) {
			b[i] = (byte)(v >> 24);
			b[i + 1] = (byte)(v >> 16);
			b[i + 2] = (byte)(v >> 8);
			b[i + 3] = (byte)v;
		}
	}
}
