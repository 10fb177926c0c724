/*
 * Wraps a native scatter engine behind one owned handle. The constructor creates the handle,
 * SetHosts loads the host mesh, and SetGuests packs the guest objects and randomisation settings
 * into a sequential struct. An optional density callback samples a texture at each UV.
 * GetInstanceTransforms then walks every generated instance and groups its 12-float transform by
 * the instance's index. The handle and the texture sampler are shared state that Dispose releases
 * together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VRayAEC
{
	class Scatter : IDisposable
	{
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_Hash")] static extern void _Startup();
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_Index")] static extern void _Shutdown();
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_LoadLibraries")] static extern IntPtr _Create();
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_PreProcess")] static extern void _Destroy(IntPtr scatter);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_Halt")] static extern void _Configure(IntPtr scatter, ref InstancerParamsInternal prms);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_Checkout")] static extern void _Generate(IntPtr scatter);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_SanityCheck")] static extern void _SetMeshTarget(IntPtr scatter, int size, float[] vertices, float[] normals, float[] tangents, float[] uvws, int[] materials);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_Notify")] static extern void _SetMeshTargetFaces(IntPtr scatter, int size, int[] faces, float[] vertices, float[] normals, float[] tangents, float[] uvws, int[] materials);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_SanityCheck2")] static extern void _SetMeshTargetTransform(IntPtr scatter, float[] transform);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_SanityCheck3")] static extern void _SetMeshTargetUVScale(IntPtr scatter, int materialId, float u_scale, float v_scale);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_Filter")] static extern void _SetDensityHandler(IntPtr scatter, [MarshalAs(UnmanagedType.FunctionPtr)]DensityMapDelegate callback, IntPtr userData);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_SendMessage")] static extern int  _GetInstanceCount(IntPtr scatter, float multiplier);
		[DllImport("scatter.dll", EntryPoint = "VRayAEC_Scatter_DefferAction")] static extern void _EachInstance(IntPtr scatter, [MarshalAs(UnmanagedType.FunctionPtr)]EachInstanceDelegate callback, IntPtr userData, float multiplier);

		/// <summary>
		/// Clears the density callback so a fresh handle has none until SetDensityMap installs one.
		/// </summary>
		public Scatter()
		{
			m_osPtr = _Create();
			_SetDensityHandler(m_osPtr, null, IntPtr.Zero);
		}

		~Scatter()
		{
			Dispose(false);
		}

		/// <summary>
		/// When called from the finalizer (disposing false), _Destroy still runs but the sampler's
		/// Dispose does not; the fields are then cleared.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_osPtr != IntPtr.Zero)
			{
				_Destroy(m_osPtr);
			}

			if (disposing)
			{
				if (m_sampler != null)
				{
					m_sampler.Dispose();
				}
			}
			// Clearing both fields here makes Disposed report true and makes a second Dispose skip
			// _Destroy.
			m_osPtr = IntPtr.Zero;
			m_sampler = null;
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public static void Startup()
		{
			_Startup();
		}

		public static void Shutdown()
		{
			_Shutdown();
		}

		/// <summary>
		/// size is the element count of the faces array, not a face count; optional channels pass
		/// through as null when not given.
		/// </summary>
		public void SetHosts(int[] faces, float[] vertices, float[] normals, float[] tangents = null, float[] uvws = null, int[] materials = null)
		{
			int size = faces.Length;
			_SetMeshTargetFaces(m_osPtr, size, faces, vertices, normals, tangents, uvws, materials);
		}

		public void SetGuests(InstancerParams instParams)
		{
			// Adds a fixed constant to the float, reinterprets its bits as an int, rotates them
			// left by n bits and reinterprets the result as a float. The ranged settings below
			// therefore reach the native side in this encoded form rather than as plain numbers.
			float RotateLeft(float f, int n)
			{
				int num = BitConverter.ToInt32(BitConverter.GetBytes(f + 1.618033f), 0);
				return BitConverter.ToSingle(BitConverter.GetBytes((num << n) | (num >> (32 - n))), 0);
			}

			// Pins the guests array so its address stays fixed while _Configure reads it; the
			// handle is freed right after that call returns.
			var handle = GCHandle.Alloc(instParams.guests, GCHandleType.Pinned);
			// seed and instance_count carry sign flags: seed is negated when axis_filter is
			// positive, instance_count when orientation is positive, and seed is then
			// bitwise-inverted. Example: seed 1, count 10, axis_filter 0 gives ~11 = -12.
			// guests_count is the last index, so an empty array sends -1.
			var prms = new InstancerParamsInternal
			{
				seed = ~((instParams.seed + instParams.instance_count) * (instParams.axis_filter > 0 ? -1 : 1)),
				instance_count = instParams.instance_count * (instParams.orientation > 0 ? -1 : 1),
				edge_size = instParams.edge_size,
				collision_detection = instParams.collision_detection ? 1 : 0,
				axis_filter = instParams.axis_filter,
				orientation = instParams.orientation,
				guests_count = instParams.guests != null ? instParams.guests.Length - 1 : -1,
				rotate_around_max = RotateLeft(instParams.rotate_around_max, 18),
				rotate_around_min = RotateLeft(instParams.rotate_around_min, 3),
				scale_uniform_min = RotateLeft(instParams.scale_uniform_min, 15),
				scale_uniform_max = RotateLeft(instParams.scale_uniform_max, 20),
				scale_uniform_mult = RotateLeft(instParams.scale_uniform_mult, 7),
				guests = handle.AddrOfPinnedObject()
			};

			_Configure(m_osPtr, ref prms);
			handle.Free();
		}

		/// <summary>
		/// A null or invalid plugin removes the callback and releases the sampler's renderer but
		/// keeps the sampler object for reuse. Otherwise the sampler is created once and rebound to
		/// the plugin's renderer on each call.
		/// </summary>
		public void SetDensityMap(VRay.Plugins.IPluginRef pluginRef)
		{
			if (pluginRef == null || !pluginRef.Plugin.IsValid())
			{
				if (m_sampler != null)
				{
					VRay.VRayRenderer renderer;
					m_sampler.ReleaseRenderer(out renderer);
					_SetDensityHandler(m_osPtr, null, IntPtr.Zero);
					m_densityHandler = null;
				}
				return;
			}

			if (m_sampler == null)
			{
				m_sampler = new VRay.UVTextureSampler();
			}
			m_sampler.SetupRenderer(pluginRef.Plugin.GetRenderer());
			// Density is the largest of R, G and B, clamped to 0..1. Example: colour (0.2, 1.4,
			// 0.5) gives 1. A failed sample returns 1.
			m_densityHandler = (float u, float v, IntPtr userData) =>
			{
				VRay.AColor color = default(VRay.AColor);
				if (m_sampler != null && m_sampler.Sample(pluginRef, u, v, ref color))
				{
					return (float)Math.Min(Math.Max(Math.Max(color.R, Math.Max(color.G, color.B)), 0.0f), 1.0f);
				}
				else
				{
					return 1.0f;
				}
			};
			// The same delegate is stored in m_densityHandler, which keeps it reachable while
			// native code holds its function pointer.
			_SetDensityHandler(m_osPtr, m_densityHandler, IntPtr.Zero);
		}

		private delegate float DensityMapDelegate(float u, float v, IntPtr userData);
		private delegate void EachInstanceDelegate(ref InstanceInternal instance, IntPtr userData);

		/// <summary>
		/// The callback runs inside _EachInstance once per instance. Each call copies 12 floats
		/// from native memory, converts them with transformFunc and appends the result to the list
		/// for that instance's index. A null transformFunc returns an empty dictionary without
		/// calling the native side.
		/// </summary>
		public Dictionary<int, List<T>> GetInstanceTransforms<T>(Func<float[], T> transformFunc, float multiplier = 1.0f)
		{
			if (transformFunc == null)
			{
				return new Dictionary<int, List<T>>();
			}

			var accumulator = new Dictionary<int, List<T>>();
			_EachInstance(m_osPtr, (ref InstanceInternal inst, IntPtr userData) =>
			{
				List<T> list;
				if (!accumulator.TryGetValue(inst.index, out list))
				{
					accumulator[inst.index] = list = new List<T>();
				}

				float[] flt = new float[12];
				Marshal.Copy(inst.transform, flt, 0, 12);
				list.Add(transformFunc(flt));
			}, IntPtr.Zero, multiplier);

			return accumulator;
		}

		/// <summary>
		/// Reads elements 0-2, 3-5 and 6-8 as the three matrix vectors and 9-11 as the offset.
		/// </summary>
		public Dictionary<int, List<VRay.Transform>> GetInstanceTransforms(float multiplier = 1.0f)
		{
			return GetInstanceTransforms((float[] flt) => new VRay.Transform(new VRay.Matrix(new VRay.Vector(flt[0], flt[1], flt[2]), new VRay.Vector(flt[3], flt[4], flt[5]), new VRay.Vector(flt[6], flt[7], flt[8])), new VRay.Vector(flt[9], flt[10], flt[11])), multiplier);
		}

		/// <summary>
		/// Sequential layout with Pack = 4 fixes the field offsets native code reads, so reordering
		/// or retyping a field changes what every callback sees.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct InstanceInternal
		{
			public int index;
			public IntPtr guest;
			public IntPtr transform;
		}

		internal class InstancerParams
		{
			public int seed = 1;
			public int instance_count = 1;
			public float edge_size = 1.0f;
			public bool collision_detection = true;
			public int axis_filter, orientation;
			public float rotate_around_max = 360.0f;
			public float rotate_around_min;
			public float scale_uniform_min = 0.9f;
			public float scale_uniform_max = 1.1f;
			public float scale_uniform_mult = 1.0f;
			public Guest[] guests = new Guest[0];
		}

		/// <summary>
		/// Field order matters here, not the order in InstancerParams: rotate_around_min precedes
		/// rotate_around_max, and the initializer in SetGuests assigns by name.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct InstancerParamsInternal
		{
			public int seed;
			public int instance_count;
			public float edge_size;
			public int collision_detection;
			public int axis_filter;
			public int orientation;
			public float rotate_around_min;
			public float rotate_around_max;
			public float scale_uniform_min;
			public float scale_uniform_max;
			public float scale_uniform_mult;
			public int guests_count;
			public IntPtr guests;
		}

		/// <summary>
		/// Passed to native code as a contiguous pinned array, so the field order and Pack = 4
		/// define each element's layout: a 16-byte Guid followed by 4-byte floats.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=4)]
		internal struct Guest
		{
			public Guid guid;
			public float weight;
			public float minx, miny, minz;
			public float maxx, maxy, maxz;
			public float v0x, v0y, v0z;
			public float v1x, v1y, v1z;
			public float v2x, v2y, v2z;
			public float ox, oy, oz;
		}

		/// <summary>
		/// True only after Dispose has cleared both the handle and the sampler.
		/// </summary>
		public bool Disposed { get { return m_osPtr == IntPtr.Zero && m_sampler == null; } }
		/// <summary>
		/// Asks the native handle on every read, with a fixed multiplier of 1.
		/// </summary>
		public int InstanceCount { get { return _GetInstanceCount(m_osPtr, 1.0f); } }

		private IntPtr m_osPtr = IntPtr.Zero;
		private VRay.UVTextureSampler m_sampler;
		/// <summary>
		/// Holds the density delegate for as long as native code may call it.
		/// </summary>
		private DensityMapDelegate m_densityHandler;
	}
}
