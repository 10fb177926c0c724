/*
 * Declares the entry points into sceneman.dll, the callback delegate types the native side
 * invokes, and the UTF-8 custom marshaller that every string crossing the boundary goes through.
 * Scenes, graphs, iterators, callback objects and asset importers are held as raw IntPtr handles,
 * and plugins and parameters as int ids that one call returns and later calls take back.
 * Variable-length results are mostly not returned directly: the native side calls back through an
 * AllocateDelegate or a similar delegate, passing along the caller's userdata. All string
 * marshalling shares one Utf8Marshaller instance and its list of pinned handles.
 */
using System;
using System.Runtime.InteropServices;
using VRayAEC.Enscape;

namespace VRayAEC {

	internal static partial class NativeMethods {



		#region DLL imports.

		/// <summary>
		/// Returns the scene handle that the Scene_* calls take as instance; it stays owned by the
		/// caller until it is passed once to Scene_Destroy and must not be used after that.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern IntPtr
		VRayAEC_Scene_Create();
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_Destroy(IntPtr instance);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_Clear(IntPtr instance);
		/// <summary>
		/// A bool with no MarshalAs is marshalled as a 4-byte Win32 BOOL, so the native side must
		/// use a 32-bit value here and for every other bool in this class declared without an
		/// explicit type.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_Empty(IntPtr instance);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_Flags(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_SetFlags(IntPtr instance, int flags);

		/// <summary>
		/// The explicit Bool attribute gives the same 4-byte BOOL as the default. The id comes back
		/// as an unsigned 64-bit value, so narrowing it to int or long would misread values above
		/// their range.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern UInt64
		VRayAEC_Scene_GetId(IntPtr instance, [MarshalAs(UnmanagedType.Bool)] bool genNewId);
		/// <summary>
		/// As with every numIds and int[] pair in this class, the array crosses as a pointer to its
		/// first element with no length of its own, so numIds is the only bound the native side
		/// sees and must not exceed the array's length. Parameters bind by position, so the first
		/// parameter's spelling has no effect on the call.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_Migrate(IntPtr insance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] pluginIds);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_AutoGenHandlers(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_GenHandlers(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] pluginIds);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_GenHandler(IntPtr instance, int pluginId, int paramId);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_GenInverseHandlers(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] pluginIds);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_GenInverseHandler(IntPtr instance, int pluginId, int paramId);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_GenHierarchicalNames(IntPtr instance, bool singleBrdfMtlGlobal);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_DeleteDynamicUserData(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] pluginIds);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_DeleteLegacyParams(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] pluginIds);

		/// <summary>
		/// MarshalType names the marshaller by its reflection name, with + separating the nested
		/// Utf8Marshaller from NativeMethods. Renaming or moving either type compiles cleanly but
		/// fails at run time for every declaration that uses the string. numTokens must match
		/// tokens.Length, because the count travels separately.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_SetSuperTokens(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] tokens, int numTokens,
			bool set);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_BeginChange(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string token);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_EndChange(IntPtr instance);

		/// <summary>
		/// The callback receives flags, the count numRels and two raw pointers, ids and names. The
		/// declaration does not describe the layout of those pointers, so reading them is left
		/// entirely to the callback.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_Diff(IntPtr instance, [MarshalAs(UnmanagedType.FunctionPtr)] AllocateChangeSetDelegate callback, IntPtr userdata);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_DiffEmpty(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_DiffChangeFlags(IntPtr instance);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ExclusiveLock(IntPtr instance, int @lock, int write);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_Subscribe(IntPtr instance, IntPtr cbObject);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_Unsubscribe(IntPtr instance, IntPtr cbObject);

		/// <summary>
		/// IOFormat has no MarshalAs here, so it crosses as its enum's underlying type; the
		/// ImportFile family below fixes it to a 4-byte I4 explicitly.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_Open(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string fileName,
			IOFormat format, int flags);
		/// <summary>
		/// Open returns an int, but the ToList variants return bool and deliver their output
		/// through callback. That callback is given a byte count and the userdata passed here, and
		/// it returns the pointer the native side then uses.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_OpenToList(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string fileName,
			IOFormat format, int flags,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);

		/// <summary>
		/// Takes the text in buffer instead of a file name; the string is converted to UTF-8 by the
		/// custom marshaller before the call.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_Load(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string buffer,
			IOFormat format, int flags);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_LoadToList(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string buffer,
			IOFormat format, int flags,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);
		/// <summary>
		/// numBuffers must equal buffers.Length. The whole string[] goes through the single shared
		/// Utf8Marshaller for the duration of the call.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_LoadMultiple(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] buffers, int numBuffers,
			IOFormat format, int flags);

		/// <summary>
		/// Both handles are IntPtr, with the receiving scene first and otherInstance second, so
		/// swapping them still compiles. otherInstance has to stay valid for the whole call.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_Import(IntPtr instance, IntPtr otherInstance, int flags);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ImportToList(IntPtr instance, IntPtr otherInstance, int flags,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_ImportFile(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string fileName,
			[MarshalAs(UnmanagedType.I4)] IOFormat format, int flags);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ImportFileToList(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string fileName,
			[MarshalAs(UnmanagedType.I4)] IOFormat format, int flags,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_ImportBuffer(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string buffer,
			[MarshalAs(UnmanagedType.I4)] IOFormat format, int flags);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ImportBufferToList(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string buffer,
			[MarshalAs(UnmanagedType.I4)] IOFormat format, int flags,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ImportMultipleBuffers(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] buffers,
			int numBuffers, IOFormat format, int flags);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_ImportPlugins(IntPtr instance, IntPtr otherInstance,
			int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids, int flags);

		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ImportPluginsToList(IntPtr instance, IntPtr otherInstance,
			int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids, int flags,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);

		/// <summary>
		/// Export takes the ids to write and returns its output only through callback; no file name
		/// is involved, unlike ExportVROpt and ExportVRMat below.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_Export(IntPtr instance,
			int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids,
			[MarshalAs(UnmanagedType.I4)] IOFormat format, int flags,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ClearOptionsPlugins(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_OptionsPlugins(IntPtr instance,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);
		/// <summary>
		/// These two exports report through a SceneDelegate, which receives a scene pointer and
		/// userdata rather than an allocation request.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ExportVROpt(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string fileName,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string filesPath,
			[MarshalAs(UnmanagedType.FunctionPtr)] SceneDelegate callback, IntPtr userdata);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ExportVRMat(IntPtr instance,
			int pluginId,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string fileName,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string filesPath,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string category,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string preview,
			[MarshalAs(UnmanagedType.FunctionPtr)] SceneDelegate callback, IntPtr userdata);

		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_SetPluginDefaults(IntPtr instance, int pluginId);
		/// <summary>
		/// Returns the new plugin's int id, which the per-plugin calls such as CreateParam, Param,
		/// PluginMeta, RenamePlugin and DeletePlugin take as pluginId.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_CreatePlugin(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string name,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string type,
			bool seed);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_DeletePlugin(IntPtr instance, int pluginId, bool deleteChildren, bool deleteRefs);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_DeletePlugins(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids, bool deleteChildren, bool deleteRefs);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_SeedPlugins(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids, int flags);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_SeedCategories(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);

		/// <summary>
		/// repChar is an int, so a C# char argument widens to its UTF-16 code unit value before the
		/// call.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ReplaceIllegalChars(IntPtr instance, int repChar, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids, bool repRefs);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_EliminateCRefs(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids, bool doChange);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_EmptyNullStrings(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_DeleteUnnamedPlugins(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ScaleParameters(IntPtr instance, float factor, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_SetVersion(IntPtr instance, int version, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_Plugin(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string name);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_Plugins(IntPtr instance,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userData);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_PluginCount(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_PluginsByTypes(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] types, int numTypes,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userData);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_PluginsByCategories(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] categories, int numCategories,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userData);

		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_Assets(IntPtr instance,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userData);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_AssetCount(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_AssetsByTypes(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] types, int numTypes,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userData);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_AssetsByCategories(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] categories, int numCategories,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userData);

		/// <summary>
		/// Each out string is converted by MarshalNativeToManaged through Util.FromUTF8. When
		/// CleanUpNativeData receives such a native pointer, it finds no pinned handle at that
		/// address and returns, so these buffers are never freed by this marshaller.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_PluginMeta(IntPtr instance, int pluginId,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string name,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string type,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string category,
			out int version);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_ValueHashCode(IntPtr instance, int paramId, int flags);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_PluginHashCode(IntPtr instance, int pluginId, int flags);

		/// <summary>
		/// Returns a parameter id. ParamMeta, DeleteParam, ValueType, Value, SetValue and
		/// ValueHashCode take that id as paramId, and they take no plugin id alongside it.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_CreateParam(IntPtr instance, int pluginId,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string name,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string type,
			bool custom, bool fileName, bool seed);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_Param(IntPtr instance, int pluginId,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string name);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_ParamMeta(IntPtr instance, int paramId,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string name,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string type,
			out bool custom,
			out bool fileName);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_DeleteParam(IntPtr instance, int paramId);
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.I4)] internal static extern ValueTypes
		VRayAEC_Scene_ValueType(IntPtr instance, int paramId);
		/// <summary>
		/// The return value is the value's type, fixed to a 4-byte I4, with a raw data pointer and
		/// listCount as outputs. How data must be read depends entirely on that returned
		/// ValueTypes.
		/// </summary>
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.I4)] internal static extern ValueTypes
		VRayAEC_Scene_Value(IntPtr instance, int paramId, out IntPtr data, out int listCount);
		/// <summary>
		/// Takes the same type, pointer and count triple in the other direction, with type passed
		/// as its enum's underlying type; the caller keeps ownership of the memory at data.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_SetValue(IntPtr instance, int paramId, ValueTypes type, IntPtr data, int listCount);

		/// <summary>
		/// numNames must match name.Length and numProtNames must match protNames.Length, since both
		/// arrays cross without their own lengths.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_UniqueNames(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] name, int numNames,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] protNames, int numProtNames,
			int flags, [MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);

		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_RenamePlugin(IntPtr instance, int pluginId,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string to, bool children, bool refs);
		/// <summary>
		/// SizeParamIndex counts parameters from zero, including instance, so 2 names num.
		/// renameDelegate is given an index, a plugin id and the old name, and its returned string
		/// crosses back through the custom marshaller.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_RenamePlugins(IntPtr instance,
	[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] int[] ids,
	int num,
	[MarshalAs(UnmanagedType.FunctionPtr)] RenamePluginsDelegate renameDelegate,
	bool children,
	bool refs,
	IntPtr userData
		);

		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_DuplicateTree(IntPtr instance, int pluginId,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string newName, bool children, bool refs);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_SetPath(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string path);
		/// <summary>
		/// The returned pointer is converted through MarshalNativeToManaged, so the path arrives as
		/// a managed string decoded from UTF-8.
		/// </summary>
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] internal static extern string
		VRayAEC_Scene_Path(IntPtr instance);

		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_AddSearchPath(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string path);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ClearSearchPaths(IntPtr instance);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ResolveRelativePaths(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_RelinkFiles(IntPtr instance, int depth, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);

		/// <summary>
		/// The native side consults callback, a ResolveFilePathDelegate, with the userData given
		/// here; ids limits the call to numIds plugins.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_RelinkFilesInteractive(IntPtr instance,
			[MarshalAs(UnmanagedType.FunctionPtr)] ResolveFilePathDelegate callback, IntPtr userData,
			int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_AllFiles(IntPtr instance, int numIds, [MarshalAs(UnmanagedType.LPArray)] int[] ids,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);


		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_CreateEnscapeMaterial(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string name,
			ApiMaterialParams prms,
			float meters_scale);

		/// <summary>
		/// triplanar is marshalled explicitly as a 4-byte BOOL. Output goes through callback in the
		/// same allocation pattern as the ToList calls.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Scene_ExplodeCosmosAsset(IntPtr instance, int assetId,
			float scale,
			[MarshalAs(UnmanagedType.Bool)] bool triplanar,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback,
			IntPtr userdata);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ProcessMaterialsPreSeed(IntPtr instance);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Scene_ProcessMaterialsPostSeed(IntPtr instance, float scale);

		/// <summary>
		/// The preset is fixed to a 4-byte I4 return, and the gpu flag uses the default BOOL
		/// marshalling.
		/// </summary>
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.I4)] internal static extern QualityPreset
		VRayAEC_Scene_QualityPreset(IntPtr instance, bool gpu);

		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Scene_MemoryUsage(IntPtr instance, [MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userdata);

		/// <summary>
		/// Reports through the same AllocateChangeSetDelegate shape that Scene_Diff uses, so one
		/// callback implementation can serve both calls.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_ChangeSet_Get(IntPtr instance, [MarshalAs(UnmanagedType.FunctionPtr)] AllocateChangeSetDelegate callback, IntPtr userData);
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] internal static extern string
		VRayAEC_ChangeSet_Token(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_ChangeSet_Empty(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_ChangeSet_Flags(IntPtr instance);

		/// <summary>
		/// The function pointer made from onNotify does not keep the delegate alive. The caller
		/// must hold a managed reference to it for as long as native code may still invoke it, or a
		/// notification can land on a collected delegate.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern IntPtr
		VRayAEC_Callbacks_Create([MarshalAs(UnmanagedType.FunctionPtr)] OnNotifyDelegate onNotify, IntPtr userData);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Callbacks_Destroy(IntPtr instance);

		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Callbacks_SetDeferTarget(IntPtr instance);
		/// <summary>
		/// DeferDelegate takes a single IntPtr. The same keep-alive rule applies for as long as the
		/// callback may run after Defer returns.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Callbacks_Defer(IntPtr instance, [MarshalAs(UnmanagedType.FunctionPtr)] DeferDelegate callback, IntPtr userData);

		/// <summary>
		/// Both the events argument and the return are fixed to 4-byte I4 values of SceneEvents.
		/// </summary>
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.I4)] internal static extern SceneEvents
		VRayAEC_Callbacks_SetEvents(IntPtr instance,
			[MarshalAs(UnmanagedType.I4)] SceneEvents events);

		/// <summary>
		/// The Meta_* calls take no scene handle, so they act on data held by the library itself
		/// and not on any one scene.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Meta_Overwrite(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string metaFileName,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string handlersFileName);

		/// <summary>
		/// defVal is a raw pointer whose layout is given by defValType and listCount, as with
		/// Scene_Value, while dataType arrives as a decoded UTF-8 string.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Meta_ParamMeta(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string pluginType,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string paramName,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string dataType,
			out ValueTypes defValType,
			out IntPtr defVal,
			out int listCount,
			out bool custom,
			out bool fileName);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Meta_PluginMeta(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string pluginName,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string category,
			out int version);
		[DllImport("sceneman.dll")] internal static extern int
		VRayAEC_Meta_PluginsVersion();
		/// <summary>
		/// Argument order differs from the rest of this class: flags sits between callback and
		/// userdata.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Meta_EnumFileParams([MarshalAs(UnmanagedType.FunctionPtr)] EnumFileParamsDelegate callback, int flags, IntPtr userdata);

		[DllImport("sceneman.dll")] internal static extern IntPtr
		VRayAEC_Graph_Create(IntPtr instance, int pluginId);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Graph_Destroy(IntPtr instance);

		/// <summary>
		/// mode is fixed to I4 while filter is a plain int. Results arrive through
		/// AllocateGraphDelegate, which has the change-set shape without flags.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Graph_Walk(IntPtr instance, int rootId, [MarshalAs(UnmanagedType.I4)] GraphWalkingMode mode, int filter,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateGraphDelegate callback, IntPtr userData);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Graph_SuppressParam(IntPtr instance, int paramId);

		/// <summary>
		/// Returns a handle that is released with Iterator_Destroy. ParamMeta and Value read the
		/// iterator's current position, so their results depend on the Next calls made before them.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern IntPtr
		VRayAEC_Iterator_Create(IntPtr scene, int pluginId);
		[DllImport("sceneman.dll")] internal static extern void
		VRayAEC_Iterator_Destroy(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Iterator_Next(IntPtr instance);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Iterator_ParamMeta(IntPtr instance, out int paramId);
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Iterator_Value(IntPtr instance, out IntPtr value, out int listItem);

		/// <summary>
		/// The I4 on an int return matches the default width; the enum argument is likewise fixed
		/// to four bytes.
		/// </summary>
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.I4)] internal static extern int
		VRayAEC_EnumInteractivityPreset([MarshalAs(UnmanagedType.I4)] InteractivityLevel level,
			[MarshalAs(UnmanagedType.FunctionPtr)] EnumInteractivityPresetDelegate callback, IntPtr userData);

		/// <summary>
		/// gpu and inv are explicit 4-byte BOOLs. enumCb uses EnumQualityPresetDelegate, whose
		/// strings are marshalled differently from the other callbacks.
		/// </summary>
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.I4)] internal static extern int
		VRayAEC_EnumQualityPreset([MarshalAs(UnmanagedType.I4)] QualityPreset level,
			[MarshalAs(UnmanagedType.Bool)] bool gpu, [MarshalAs(UnmanagedType.Bool)] bool inv, float param,
			[MarshalAs(UnmanagedType.FunctionPtr)] EnumQualityPresetDelegate enumCb, IntPtr userData);
		[DllImport("sceneman.dll")]
		internal static extern void VRayAEC_ReduceFilePaths(int numPaths,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] paths,
			[MarshalAs(UnmanagedType.FunctionPtr)] AllocateDelegate callback, IntPtr userData);
		/// <summary>
		/// num is a UInt64 count that the native side applies to both paths and names, so each
		/// array must hold at least num entries. The ProgressDelegate is passed iItem and nItems.
		/// </summary>
		[DllImport("sceneman.dll")]
		internal static extern int VRayAEC_Zipper_Zip(
	[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string file,
	[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] paths,
	[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string[] names,
	UInt64 num,
	[MarshalAs(UnmanagedType.FunctionPtr)] ProgressDelegate callback, IntPtr userData);

		/// <summary>
		/// Returns an importer handle that is released with AssetImporter_Destroy; both flags use
		/// the default BOOL marshalling.
		/// </summary>
		[DllImport("sceneman.dll")]
		internal static extern IntPtr VRayAEC_Enscape_AssetImporter_Create(bool allowBlacklisted, bool addZipExtractPath);
		[DllImport("sceneman.dll")]
		internal static extern void VRayAEC_Enscape_AssetImporter_Destroy(IntPtr instance);
		[DllImport("sceneman.dll")]
		internal static extern void VRayAEC_Enscape_AssetImporter_AddSearchPath(IntPtr instance, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string path);
		/// <summary>
		/// Takes no importer handle, so the directory it returns does not depend on any particular
		/// importer instance.
		/// </summary>
		[DllImport("sceneman.dll")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")]
		internal static extern string VRayAEC_Enscape_AssetImporter_GetAssetExtractDir();
		/// <summary>
		/// The result is fixed to I4. geometry and material come back as out strings converted from
		/// UTF-8, and notifier returns its own string through the custom marshaller.
		/// </summary>
		[DllImport("sceneman.dll")]
		[return: MarshalAs(UnmanagedType.I4)]
		internal static extern AssetLoadResult VRayAEC_Enscape_AssetImporter_ImportMergedByUUID(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string uuid,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string options,
			[MarshalAs(UnmanagedType.FunctionPtr)] PluginPoolNotifyDelegate notifier, IntPtr userData,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string geometry,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string material);
		/// <summary>
		/// Same outputs as the UUID form, with the zip file path added ahead of uuid.
		/// </summary>
		[DllImport("sceneman.dll")]
		[return: MarshalAs(UnmanagedType.I4)]
		internal static extern AssetLoadResult VRayAEC_Enscape_AssetImporter_ImportMergedByZipFile(IntPtr instance,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string file,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string uuid,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string options,
			[MarshalAs(UnmanagedType.FunctionPtr)] PluginPoolNotifyDelegate notifier, IntPtr userData,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string geometry,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] out string material);

		/// <summary>
		/// keywords is passed by ref, so the native call works on the caller's variable rather than
		/// on a copy. supported crosses as its enum's underlying type.
		/// </summary>
		[DllImport("sceneman.dll")] [return: MarshalAs(UnmanagedType.I4)] internal static extern MaterialKeywordFamilies
	VRayAEC_Enscape_MaterialKeywords_GetMaterialFamily([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string testString, ref MaterialKeywords keywords, MaterialKeywordFamilies supported);
		/// <summary>
		/// Here keywords is passed by value, unlike in GetMaterialFamily.
		/// </summary>
		[DllImport("sceneman.dll")] internal static extern bool
		VRayAEC_Enscape_MaterialKeywords_Matches([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string testString, MaterialKeywords keywords);

		#endregion

		#region Delegates.

		/// <summary>
		/// Every delegate declares StdCall, so the native function pointer types it is passed to
		/// must use the same convention; a mismatch leaves the stack unbalanced on return.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		void AllocateChangeSetDelegate(int flags, UInt64 numRels, IntPtr ids, IntPtr names, IntPtr userData);
		/// <summary>
		/// bytes is a UInt64, while managed allocation APIs take int or IntPtr sizes, so an
		/// implementation must check that the requested size fits before allocating.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		IntPtr AllocateDelegate(UInt64 bytes, IntPtr userData);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		void AllocateGraphDelegate(UInt64 numRels, IntPtr ids, IntPtr names, IntPtr userData);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		void SceneDelegate(IntPtr scene, IntPtr userData);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		void DeferDelegate(IntPtr arg);

		/// <summary>
		/// token is decoded from UTF-8 by the custom marshaller before the delegate runs. args is a
		/// raw pointer to numArgs arguments that the handler reads itself.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		void OnNotifyDelegate(IntPtr scene, SceneEvents events,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string token,
			int numArgs, IntPtr args);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		int EnumFileParamsDelegate(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string plugin,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string param,
			IntPtr userData);

		/// <summary>
		/// The bool return uses the default 4-byte BOOL, so the native caller must read a 32-bit
		/// value.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate
		bool EnumInteractivityPresetDelegate(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string pluginName,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string paramName,
			float value, IntPtr userData);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate void ProgressDelegate(UInt64 iItem, UInt64 nItems, IntPtr userData);

		/// <summary>
		/// These two strings are marshalled as LPStr, meaning ANSI in the system code page, not
		/// through Utf8Marshaller, so non-ASCII names decode differently than in the other
		/// callbacks.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate bool EnumQualityPresetDelegate(
			[MarshalAs(UnmanagedType.LPStr)] string pluginName,
			[MarshalAs(UnmanagedType.LPStr)] string paramName,
			float value, IntPtr ud);

		/// <summary>
		/// The returned string crosses to native code through the custom marshaller, as does the
		/// oldName argument in the other direction.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")]
		internal delegate string RenamePluginsDelegate(int index, int plgId,
		[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")] string oldName,
		IntPtr userData);
		/// <summary>
		/// SizeParamIndex = 0 points at numPaths, so the marshaller builds a managed tokens array
		/// with exactly numPaths pointers. resolved stays a raw pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate bool ResolveFilePathDelegate(int numPaths,
		[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] tokens,
		IntPtr resolved, IntPtr userData);

		/// <summary>
		/// evt is fixed to I4, and args is a raw pointer to nargs arguments. The returned string
		/// goes to native code through the custom marshaller.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VRayAEC.NativeMethods+Utf8Marshaller")]
		internal delegate string PluginPoolNotifyDelegate(IntPtr sender, [MarshalAs(UnmanagedType.I4)] PluginPoolEvents evt, int nargs, IntPtr args);

		#endregion

		#region Custom marshalers.

		// ReSharper disable once InconsistentNaming
		internal partial class Utf8Marshaller : ICustomMarshaler {
			/// <summary>
			/// The runtime obtains custom marshallers through the static GetInstance, and this one
			/// always returns the same object. Every call and thread using Utf8Marshaller therefore
			/// shares this instance and its handles list.
			/// </summary>
			private static readonly Utf8Marshaller instance = new Utf8Marshaller();
			/// <summary>
			/// Each entry groups the GCHandles pinned for one marshalled value. CleanUpNativeData
			/// identifies a group by the pinned address of any handle in it, so every stored handle
			/// must be of the Pinned type, or AddrOfPinnedObject throws during the search.
			/// </summary>
			private readonly System.Collections.Generic.List<System.Runtime.InteropServices.GCHandle[]> handles =
new System.Collections.Generic.List<System.Runtime.InteropServices.GCHandle[]>();

			/// <summary>
			/// ICustomMarshaler requires a static GetInstance(string) method. The cookie argument
			/// is ignored, and the default value only allows calling it without one.
			/// </summary>
			public static ICustomMarshaler GetInstance(string _ = null) {
				return instance;
			}
			/// <summary>
			/// No managed resource is created per call, so there is nothing to release here.
			/// </summary>
			public void CleanUpManagedData(object ManagedObj) { }
			/// <summary>
			/// Example: an entry holds handles pinned at A and B, and pNativeData equals B.
			/// FindIndex returns that entry, both A and B are freed, and the entry is removed. A
			/// pointer matching no entry, such as a string returned by the native library, leaves
			/// the list unchanged.
			/// </summary>
			public void CleanUpNativeData(IntPtr pNativeData) {
				int i = handles.FindIndex((System.Runtime.InteropServices.GCHandle[] harr) => Array.
	Exists(harr, (System.Runtime.InteropServices.GCHandle h) => h.AddrOfPinnedObject() == pNativeData));
				// A pointer with no matching group returns here untouched.
				if (i < 0) return;
				// All handles in the group are freed together, so a value pinned as several
				// objects is released in a single call.
				for (int j = 0; j < handles[i].Length; j++) handles[i][j].Free();
				// Removing the entry after freeing stops later searches from calling
				// AddrOfPinnedObject on freed handles, which would throw.
				handles.RemoveAt(i);
			}
			/// <summary>
			/// Returns, out strings and callback string arguments all reach managed code through
			/// this method, which decodes the raw pointer with Util.FromUTF8.
			/// </summary>
			public object MarshalNativeToManaged(IntPtr pNativeData) { return Util.FromUTF8(pNativeData); }
		}

		#endregion
	}
}
