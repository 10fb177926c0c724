// The managed-to-native half of the wrapper's UTF-8 string marshaller.
using System;
using System.Runtime.InteropServices;

namespace VRayAEC
{
	internal static partial class NativeMethods
	{
		internal partial class Utf8Marshaller
		{
			// Pins a NUL-terminated UTF-8 copy; CleanUpNativeData frees it by its address.
			public IntPtr MarshalManagedToNative(object managedObj)
			{
				if (!(managedObj is string s))
					return IntPtr.Zero;
				var h = Util.ToUTF8(s + "\0");
				handles.Add(new[] { h });
				return h.AddrOfPinnedObject();
			}

			public int GetNativeDataSize() => -1;
		}
	}
}
