// The plug-in's bridge to the renderer SDK, the host render plug-in, the swarm and asset-library clients and the window system.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using VRay;

namespace VRayForGrasshopper
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void SwarmTagsChangedDelegate(ref VRayInterface.SwarmLifeUpdate lifeUpdate, IntPtr ud);

	/// <summary>
	/// SizeParamIndex 5 names numHostInfo, the sixth parameter, as the length of hostInfo, so the
	/// marshaller copies that many pointers.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void SwarmSessionDelegate([MarshalAs(UnmanagedType.LPStr)] string sessionId, VRayInterface.SwarmSessionMessageType message,
		ref VRayInterface.SwarmLifeUpdate lifeUpdate, [MarshalAs(UnmanagedType.LPStr)] string hint,
		[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] IntPtr[] hostInfo, ulong numHostInfo, IntPtr ud);

	public static class VRayInterface
	{
		/// <summary>
		/// Host serves the render plug-in bridge and the asset library, Swarm the swarm client,
		/// User the window functions.
		/// </summary>
		const string Host = "VRayInterface.dll", Swarm = "sceneman.dll", User = "user32.dll";

		/// <summary>
		/// Used to get strings out of native code; the callers below store or collect each string
		/// it receives.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void StringCallback([MarshalAs(UnmanagedType.LPStr)] string s);

		#region Renderer SDK

		/// <summary>
		/// Set once the SDK assembly has loaded; while it stays null, each call to EnsureVRayLoaded
		/// tries again.
		/// </summary>
		static Assembly sdk;

		/// <summary>
		/// Loads the renderer SDK assembly this plug-in was built against; when it is not found
		/// beside the plug-in, it is looked for in the SDK folder of the host render plug-in.
		/// </summary>
		public static bool EnsureVRayLoaded()
		{
			if (sdk != null) return true;
			// Removing before adding keeps exactly one subscription however many times a failed
			// load is retried.
			AppDomain.CurrentDomain.AssemblyResolve -= FromSdkFolder;
			AppDomain.CurrentDomain.AssemblyResolve += FromSdkFolder;
			// Touching VRayRenderer makes the runtime load the SDK, which calls FromSdkFolder if
			// it is not found beside the plug-in; a missing or unloadable file leaves sdk null and
			// gives false, while any other exception propagates.
			try { sdk = SdkAssembly(); }
			catch (FileNotFoundException) { }
			catch (FileLoadException) { }
			return sdk != null;
		}

		/// <summary>
		/// Not inlined, so the reference to VRayRenderer is resolved when this method is compiled,
		/// inside the try of EnsureVRayLoaded, and not when EnsureVRayLoaded itself is compiled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static Assembly SdkAssembly() => typeof(VRayRenderer).Assembly;

		// Only the assemblies this plug-in references are looked for there.
		static Assembly FromSdkFolder(object sender, ResolveEventArgs e)
		{
			// The request carries a full display name; "Foo, Culture=neutral, PublicKeyToken=null"
			// gives "Foo".
			string name = new AssemblyName(e.Name).Name;
			// Returning null declines the request, leaving the load to fail as it would without
			// this handler.
			if (!typeof(VRayInterface).Assembly.GetReferencedAssemblies().Any(r => r.Name == name)) return null;
			string dir = VRayGlobal.AppSDKPath;
			// With no SDK folder known, file stays null and the request is declined.
			string file = dir == null ? null : Path.Combine(dir, name + ".dll");
			return file != null && File.Exists(file) ? Assembly.LoadFrom(file) : null;
		}

		#endregion

		#region Host render plug-in: frame buffer, document plugins, materials

		[DllImport(Host, EntryPoint = "VRayInterface_SetVFBState")] public static extern void SetVFBState(IntPtr renderer);
		[DllImport(Host, EntryPoint = "VRayInterface_GroupWindow")] public static extern void GroupWindow(IntPtr window, IntPtr group);
		[DllImport(Host, EntryPoint = "VRayInterface_SetAutoTransferFunction")] public static extern void SetAutoTransferFunction(IntPtr renderer);
		[DllImport(Host, EntryPoint = "VRayInterface_WrapInTexNormalMap")] public static extern void WrapInTexNormalMap(IntPtr renderer);

		[DllImport(Host, EntryPoint = "VRayInterface_BeginInteractiveUpdate")] public static extern void BeginInteractiveUpdate();
		[DllImport(Host, EntryPoint = "VRayInterface_EndInteractiveUpdate")] public static extern void EndInteractiveUpdate();
		[DllImport(Host, EntryPoint = "VRayInterface_ClearOffDocPlugins")] public static extern void ClearOffDocPlugins();
		[DllImport(Host, EntryPoint = "VRayInterface_CreateOffDocPlugin")] public static extern void CreateOffDocPlugin([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string type);
		[DllImport(Host, EntryPoint = "VRayInterface_CommitOffDocPlugins")] public static extern void CommitOffDocPlugins();
		[DllImport(Host, EntryPoint = "VRayInterface_Render")] public static extern int Render(int frame, int flags);
		[DllImport(Host, EntryPoint = "VRayInterface_GetRendererState")] public static extern int GetRendererState();

		[DllImport(Host)] static extern void VRayInterface_SetOffDocPluginProperty([MarshalAs(UnmanagedType.LPStr)] string plugin, [MarshalAs(UnmanagedType.LPStr)] string param, [MarshalAs(UnmanagedType.LPStr)] string value);

		/// <summary>The value goes over as text: plugins by name, lists comma separated.</summary>
		public static void SetOffDocPluginProperty(string plugin, string param, object value) => VRayInterface_SetOffDocPluginProperty(plugin, param, ValueText(value));

		/// <summary>
		/// Recursive: a plugin gives its name, any IEnumerable other than a string gives its items
		/// converted the same way and joined by commas, so nested lists flatten into one, and the
		/// rest use the invariant culture; new object[] { 1.5, new[] { 2, 3 } } gives "1.5,2,3".
		/// </summary>
		static string ValueText(object v) =>
			v is VRay.Plugins.Plugin p ? p.GetName()
			: v is IEnumerable list && !(v is string) ? string.Join(",", list.Cast<object>().Select(ValueText))
			: Convert.ToString(v, CultureInfo.InvariantCulture);

		/// <summary>
		/// Passed to native code as its int: Camera 0, Sun 1.
		/// </summary>
		public enum AnimationType { Camera, Sun }

		/// <summary>
		/// matrices holds 16 doubles per frame, so 3 frames send 48, each matrix row by row from
		/// M00 to M33.
		/// </summary>
		[DllImport(Host)] static extern void VRayInterface_SetExternalAnimation(int type, double[] matrices, int frames, float[] targetDistances);

		/// <summary>Hands one row-major 4x4 matrix per frame, and per frame target distances or null.</summary>
		public static void SetExternalAnimation(AnimationType type, Rhino.Geometry.Transform[] frames, float[] targetDistances) =>
			VRayInterface_SetExternalAnimation((int)type, frames.SelectMany(t => new[] {
				t.M00, t.M01, t.M02, t.M03, t.M10, t.M11, t.M12, t.M13, t.M20, t.M21, t.M22, t.M23, t.M30, t.M31, t.M32, t.M33 }).ToArray(),
				frames.Length, targetDistances);

		/// <summary>
		/// The name fetch returns is marshalled back to native code as an ANSI string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.LPStr)]
		delegate string FetchPluginDelegate([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string type);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate void MaterialExportedDelegate([MarshalAs(UnmanagedType.LPStr)] string principal, [MarshalAs(UnmanagedType.LPStr)] string entry);

		[DllImport(Host)] static extern void VRayInterface_ExportMaterial(IntPtr renderer, [MarshalAs(UnmanagedType.LPStr)] string material, FetchPluginDelegate fetch, MaterialExportedDelegate done);

		/// <summary>
		/// Exports a document material into the renderer; fetch(name, type) makes each plugin and
		/// returns its name. Gives the material's principal plugin, and through entry its displacement plugin.
		/// </summary>
		public static string ExportMaterial(VRayRenderer renderer, string material, Func<string, string, string> fetch, out string entry)
		{
			// Both stay null unless native code calls the done callback before returning; if it
			// calls it more than once, the last pair wins.
			string principal = null, entered = null;
			// The lambdas are referenced only for the length of this call, so they serve only
			// callbacks made before the native function returns.
			VRayInterface_ExportMaterial(renderer.InstanceHandle, material, (n, t) => fetch(n, t), (p, e) => { principal = p; entered = e; });
			entry = entered;
			return principal;
		}

		/// <summary>
		/// Same export, with the displacement entry discarded.
		/// </summary>
		public static string ExportMaterial(VRayRenderer renderer, string material, Func<string, string, string> fetch) => ExportMaterial(renderer, material, fetch, out _);

		/// <summary>A host material goes by its name, as GetMaterialNames lists it.</summary>
		public static string ExportMaterial(VRayRenderer renderer, Rhino.Render.RenderMaterial material, Func<string, string, string> fetch) => ExportMaterial(renderer, material?.Name, fetch);

		[DllImport(Host)] static extern void VRayInterface_EnumMaterialNames(StringCallback cb);

		public static IEnumerable<string> GetMaterialNames()
		{
			var names = new List<string>();
			// names.Add is converted to a StringCallback, so each reported name is appended in
			// order; with none reported the list is empty, not null.
			VRayInterface_EnumMaterialNames(names.Add);
			return names;
		}

		[DllImport(Host)] static extern void VRayInterface_SetSceneMaterialChangedCallback(SceneMaterialChangedDelegate cb);

		/// <summary>
		/// Kept in a static field so the single delegate handed to native code stays reachable; it
		/// forwards each change with a null sender.
		/// </summary>
		static readonly SceneMaterialChangedDelegate materialChanged = name => sceneMaterialChanged?.Invoke(null, new SceneMaterialChangedEventArgs(name));
		static EventHandler<SceneMaterialChangedEventArgs> sceneMaterialChanged;
		/// <summary>
		/// Never reset: the native callback is registered on the first subscription only, and stays
		/// registered after every handler is removed, when the null-conditional invoke does
		/// nothing.
		/// </summary>
		static bool materialCallbackSet;

		/// <summary>Raised when the host document changes a material.</summary>
		public static event EventHandler<SceneMaterialChangedEventArgs> SceneMaterialChanged
		{
			add
			{
				if (!materialCallbackSet) { VRayInterface_SetSceneMaterialChangedCallback(materialChanged); materialCallbackSet = true; }
				sceneMaterialChanged += value;
			}
			remove { sceneMaterialChanged -= value; }
		}

		#endregion

		#region Asset library

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate void TagDelegate(int id, int parent, int order, [MarshalAs(UnmanagedType.LPStr)] string label);
		/// <summary>
		/// tags points at numTags ints, which Ints copies before the managed callback sees them.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate void PackageDelegate([MarshalAs(UnmanagedType.LPStr)] string id, int rev, [MarshalAs(UnmanagedType.LPStr)] string name, long size, IntPtr tags, int numTags);
		/// <summary>
		/// tokens, files and types each point at count entries, read by Strings and Ints.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate void PackageInfoDelegate([MarshalAs(UnmanagedType.LPStr)] string id, int rev, int topRev, int avail, [MarshalAs(UnmanagedType.LPStr)] string name,
			int count, IntPtr tokens, IntPtr files, IntPtr types);

		[DllImport(Host)] static extern void VRayInterface_CosmosWorkingDirectory(StringCallback cb);
		[DllImport(Host)] static extern void VRayInterface_CosmosEnumAllTags(TagDelegate cb);
		[DllImport(Host)] static extern void VRayInterface_CosmosEnumAllPackages(PackageDelegate cb);
		[DllImport(Host)] static extern int VRayInterface_CosmosGetPackageInfo([MarshalAs(UnmanagedType.LPStr)] string id, int rev, [MarshalAs(UnmanagedType.LPStr)] string name, PackageInfoDelegate cb);
		[DllImport(Host)] static extern int VRayInterface_CosmosDownloadPackage([MarshalAs(UnmanagedType.LPStr)] string id, int rev, [MarshalAs(UnmanagedType.LPStr)] string folder);

		public static string CosmosWorkingDirectory()
		{
			// Stays null if native code never calls back; a second call would overwrite the first
			// string.
			string dir = null;
			VRayInterface_CosmosWorkingDirectory(s => dir = s);
			return dir;
		}

		public static void CosmosEnumAllTags(Action<int, int, int, string> tag) => VRayInterface_CosmosEnumAllTags((i, p, o, l) => tag(i, p, o, l));

		/// <summary>
		/// A package with no tags, or a null tag pointer, reaches the action with null rather than
		/// an empty array.
		/// </summary>
		public static void CosmosEnumAllPackages(Action<string, int, string, long, int[]> package) =>
			VRayInterface_CosmosEnumAllPackages((id, rev, name, size, tags, n) => package(id, rev, name, size, Ints(tags, n)));

		/// <summary>
		/// tokens, files and types are each read as count items; the int result becomes the bool
		/// through != 0.
		/// </summary>
		public static bool CosmosGetPackageInfo(string id, int rev, string name, Action<string, int, int, int, string, int, string[], string[], int[]> info) =>
			VRayInterface_CosmosGetPackageInfo(id, rev, name, (i, r, top, avail, n, count, tokens, files, types) =>
				info(i, r, top, avail, n, count, Strings(tokens, count), Strings(files, count), Ints(types, count))) != 0;

		/// <summary>The native call returns once the download has ended; a finished download drops the cached package and raises SceneCosmosDownload.</summary>
		public static bool CosmosDownloadPackage(string id, int rev, string folder)
		{
			// On failure nothing is dropped or raised and false comes back.
			bool done = VRayInterface_CosmosDownloadPackage(id, rev, folder) != 0;
			if (done) CosmosInterface.DropPackage(new CosmosInterface.ID(id, rev)); // its availability changed
			if (done) SceneCosmosDownload?.Invoke(null, EventArgs.Empty);
			return done;
		}

		/// <summary>
		/// Static, raised with a null sender after each successful CosmosDownloadPackage.
		/// </summary>
		public static event EventHandler SceneCosmosDownload;

		/// <summary>
		/// Copies the n ints into a managed array so callers keep no native pointer; a zero pointer
		/// or n of 0 or less gives null, and n = 3 copies 12 bytes.
		/// </summary>
		static int[] Ints(IntPtr p, int n)
		{
			if (p == IntPtr.Zero || n <= 0) return null;
			var a = new int[n];
			Marshal.Copy(p, a, 0, n);
			return a;
		}

		/// <summary>
		/// Unlike Ints, a count of 0 with a non-zero pointer is passed on to FromUTF8s instead of
		/// giving null; only a negative count or a zero pointer gives null.
		/// </summary>
		static string[] Strings(IntPtr p, int n) => p == IntPtr.Zero || n < 0 ? null : VRayAEC.Util.FromUTF8s(p, n).ToArray();

		#endregion

		#region Swarm client

		/// <summary>
		/// Cpu 1, Cuda 2, Optix 3, passed by value to VRayAEC_Swarm_NewSession.
		/// </summary>
		public enum SwarmEngine { Cpu = 1, Cuda, Optix }

		public enum SwarmSessionMessageType { ChangeHosts }

		/// <summary>Names added and removed, as arrays of UTF-8 strings.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SwarmLifeUpdate
		{
			/// <summary>
			/// Pointer and count pairs; with sequential layout the field order is what native code
			/// reads, so it must not change.
			/// </summary>
			public IntPtr Born;
			public ulong NumBorn;
			public IntPtr Died;
			public ulong NumDied;

			/// <summary>
			/// ToArray reads every string at once, so the result does not depend on Born staying
			/// valid after the callback returns.
			/// </summary>
			public IEnumerable<string> GetBorn() => VRayAEC.Util.FromUTF8s(Born, (int)NumBorn).ToArray();
			public IEnumerable<string> GetDied() => VRayAEC.Util.FromUTF8s(Died, (int)NumDied).ToArray();
		}

		[DllImport(Swarm)] internal static extern IntPtr VRayAEC_Swarm_Create(uint version, [MarshalAs(UnmanagedType.LPStr)] string gitRef, [MarshalAs(UnmanagedType.LPStr)] string binDir);
		[DllImport(Swarm)] internal static extern void VRayAEC_Swarm_Destroy(IntPtr instance);
		[DllImport(Swarm)] internal static extern int VRayAEC_Swarm_Connect(IntPtr instance, [MarshalAs(UnmanagedType.LPStr)] string address, SwarmTagsChangedDelegate tagsChanged, IntPtr ud);
		[DllImport(Swarm)] internal static extern void VRayAEC_Swarm_Disconnect(IntPtr instance);
		[DllImport(Swarm)] internal static extern void VRayAEC_Swarm_GetWebUrl(IntPtr instance, StringCallback url);
		/// <summary>
		/// tags goes over as an array of ANSI string pointers, with numTags, passed alongside, as
		/// its length; sessionId receives a string back from native code.
		/// </summary>
		[DllImport(Swarm)] internal static extern void VRayAEC_Swarm_NewSession(IntPtr instance, SwarmEngine engine, int allowWorker,
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] tags, ulong numTags, SwarmSessionDelegate listen, IntPtr ud, StringCallback sessionId);
		/// <summary>
		/// ref passes the struct's address, so the native side reads the caller's SwarmLifeUpdate
		/// in place.
		/// </summary>
		[DllImport(Swarm)] internal static extern void VRayAEC_Swarm_ModifySession(IntPtr instance, [MarshalAs(UnmanagedType.LPStr)] string session, ref SwarmLifeUpdate update);
		[DllImport(Swarm)] internal static extern int VRayAEC_Swarm_StopSession(IntPtr instance, [MarshalAs(UnmanagedType.LPStr)] string session);

		#endregion

		#region Windows

		[DllImport(User, EntryPoint = "GetWindowThreadProcessId")] public static extern int GetWindowThreadProcessId(IntPtr window, out int processId);
		/// <summary>
		/// SetWindowLongPtrW is exported only by 64-bit user32.dll, so this import resolves only in
		/// a 64-bit process.
		/// </summary>
		[DllImport(User, EntryPoint = "SetWindowLongPtrW")] public static extern IntPtr SetWindowLongPtr(IntPtr window, int index, IntPtr value);
		/// <summary>
		/// maxCount counts the terminating NUL, so at most maxCount - 1 characters are copied.
		/// </summary>
		[DllImport(User, EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)] public static extern int GetWindowText(IntPtr window, StringBuilder text, int maxCount);
		[DllImport(User, EntryPoint = "SetWindowTextW", CharSet = CharSet.Unicode)] public static extern bool SetWindowTextW(IntPtr window, string text);
		[DllImport(User, EntryPoint = "PostThreadMessageW")] static extern bool PostThreadMessageW(int threadId, int msg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// Returning false stops EnumWindows.
		/// </summary>
		delegate bool EnumWindowsProc(IntPtr window, IntPtr ud);
		[DllImport(User)] static extern bool EnumWindows(EnumWindowsProc callback, IntPtr ud);

		/// <summary>
		/// The ints widen to IntPtr with sign extension, so -1 becomes all ones in a 64-bit
		/// process.
		/// </summary>
		public static bool PostThreadMessage(int threadId, int msg, int wParam, int lParam) => PostThreadMessageW(threadId, msg, (IntPtr)wParam, (IntPtr)lParam);

		/// <summary>The first top-level window of the process whose title begins with title, or zero.</summary>
		public static IntPtr FindWindow(string title, int processId)
		{
			IntPtr found = IntPtr.Zero;
			// Each top-level window is checked in turn; the callback returns false at the first
			// match, so the search stops there.
			EnumWindows((w, _) =>
			{
				GetWindowThreadProcessId(w, out int pid);
				// A capacity of 256 leaves room for 255 characters of title, so a title prefix
				// longer than that never matches.
				var text = new StringBuilder(256);
				GetWindowText(w, text, text.Capacity);
				// StartsWith here uses the current culture's comparison.
				if (pid == processId && text.ToString().StartsWith(title)) found = w;
				return found == IntPtr.Zero;
			}, IntPtr.Zero);
			return found;
		}

		#endregion
	}
}
