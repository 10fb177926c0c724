/*
 * Pins a managed array of structs so native code can write into it through Pointer. Each Alloc
 * frees the previous pin and replaces the array, and StringAllocator reads a filled byte buffer
 * back as UTF-8 text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VRayAEC
{
	class Allocator<T> : IDisposable
		where T : struct
	{
		T[] data;
		GCHandle gcHandle;

		public Allocator()
		{
		}
		public Allocator(ulong numElements)
		{
			Alloc(numElements);
		}

		~Allocator()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (gcHandle.IsAllocated)
			{
				gcHandle.Free();
			}

			data = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public IntPtr Alloc(ulong numElems)
		{
			Dispose(true);

			data = new T[numElems];

			gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);

			return Pointer;
		}

		public IntPtr AllocBytes(ulong bytes, IntPtr a)
		{
			// The byte count is truncated to whole elements, so 10 bytes of a 4-byte T gives 2
			// elements.
			return Alloc(bytes / (ulong)Marshal.SizeOf<T>());
		}

		public IntPtr Pointer
		{
			get
			{
				return gcHandle.AddrOfPinnedObject();
			}
		}

		public T[] Data
		{
			get
			{
				return data;
			}
		}
	}

	class StringAllocator : Allocator<byte>
	{
		public string Utf8
		{
			get
			{
				if (Data != null)
				{
					// The final byte is dropped as the null terminator.
					return Encoding.UTF8.GetString(Data, 0, Data.Length - 1);
				}
				else
				{
					return null;
				}
			}
		}
	}
}
