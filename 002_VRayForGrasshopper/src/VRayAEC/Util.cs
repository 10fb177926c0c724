/*
 * Reads null-terminated UTF-8 strings and arrays of string pointers from native memory, and pins
 * UTF-8 encoded copies of managed strings for native code. Both FromUTF8 overloads measure the
 * string with CStringLength before copying its bytes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace VRayAEC
{
	static class Util
	{
		public static int CStringLength(IntPtr addr)
		{
			if (addr == IntPtr.Zero)
			{
				return -1;
			}

			var length = 0;

			// Scans one byte at a time up to the terminator, so for the bytes "ab\0" the length is
			// 2.
			while (Marshal.ReadByte(addr, length) != 0)
			{
				++length;
			}

			return length;
		}

		public static string FromUTF8(IntPtr addr)
		{
			int len;
			return FromUTF8(addr, out len);
		}

		public static string FromUTF8(IntPtr addr, out int len)
		{
			len = CStringLength(addr);

			// A null pointer (length -1) and an empty string (length 0) both give "".
			if (len <= 0)
			{
				return "";
			}

			var arr = new byte[len];

			Marshal.Copy(addr, arr, 0, arr.Length);

			return Encoding.UTF8.GetString(arr);
		}

		public static GCHandle ToUTF8(string str)
		{
			if (str == null)
			{
				return default(GCHandle);
			}

			var arr = Encoding.UTF8.GetBytes(str);

			return GCHandle.Alloc(arr, GCHandleType.Pinned);
		}

		public static IEnumerable<string> FromUTF8s(IntPtr addr, int lc)
		{
			if (addr == IntPtr.Zero || lc <= 0)
			{
				return Enumerable.Empty<string>();
			}

			IntPtr[] addrs = new IntPtr[lc];

			Marshal.Copy(addr, addrs, 0, addrs.Length);

			// Select is lazy, so each string is decoded only when the result is enumerated.
			return addrs.Select(ptr => FromUTF8(ptr));
		}
	}
}
