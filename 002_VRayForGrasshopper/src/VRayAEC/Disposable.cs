/*
 * Base for wrappers that own one native handle. Subclasses supply Alloc and Release, and Dispose
 * or the finalizer calls Release and then zeroes the handle.
 */
using System;

namespace VRayAEC
{
	abstract class Disposable : IDisposable
	{
		IntPtr instance = IntPtr.Zero;

		protected abstract IntPtr Alloc(params object[] prms);
		protected abstract void Release(IntPtr instance);

		protected Disposable()
		{
		}

		~Disposable()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				Release(Instance);
			}

			Instance = IntPtr.Zero;
		}

		public bool Disposed { get; protected set; }

		protected IntPtr Instance
		{
			get
			{
				return instance;
			}
			set
			{
				// Setting a zero handle marks the object as disposed, so a later Dispose does not
				// call Release again.
				instance = value; Disposed = (value == IntPtr.Zero);
			}
		}

		public void Dispose()
		{
			Dispose(true); GC.SuppressFinalize(this);
		}
	}
}
