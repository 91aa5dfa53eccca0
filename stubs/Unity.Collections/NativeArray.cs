// Stand-in for the engine's NativeArray<T> and its options (Unity.Collections): a managed array
// behind the same calls. Memory is always cleared, whatever the options say.
using System;

namespace Unity.Collections {
	public enum Allocator {
		Temp = 2
	}

	public enum NativeArrayOptions {
		ClearMemory = 1
	}

	public struct NativeArray<T> : IDisposable where T : struct {
		T[] items;

		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) {
			items = new T[length];
		}

		public int Length { get { return items == null ? 0 : items.Length; } }

		public T this[int index] {
			get { return items[index]; }
			set { items[index] = value; }
		}

		public static void Copy(NativeArray<T> src, NativeArray<T> dst, int length) {
			Array.Copy(src.items, dst.items, length);
		}

		public void Dispose() {
			items = null;
		}
	}
}
