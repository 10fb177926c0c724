// The scene library wrapper's own enums, delegates and event arguments, as its files use them.
using System;
using System.Collections.Generic;

namespace VRayAEC
{
	internal enum IOFormat { Debug }

	[Flags]
	internal enum ValueTypes
	{
		/// <summary>
		/// Kinds 1 to 7 are plain numbers, not single bits: String (3) holds the bits of Int (1)
		/// and Float (2), so HasFlag(Int) is true for String, and a kind is told apart only by
		/// comparing the whole value.
		/// </summary>
		None = 0, Int = 1, Float = 2, String = 3, Float3 = 4, Float4 = 5, Float9 = 6, Float12 = 7,
		/// <summary>
		/// List sits above every kind, so FloatList is 0x102, and clearing 0x100 gives back Float
		/// (2).
		/// </summary>
		List = 0x100,
		IntList = Int | List, FloatList = Float | List, StringList = String | List, Float3List = Float3 | List,
		Float4List = Float4 | List, Float9List = Float9 | List, Float12List = Float12 | List,
	}

	[Flags]
	internal enum SceneEvents
	{
		/// <summary>
		/// Each event is its own power of two, so several can be set at once; Changed |
		/// PluginAdded, for instance, is 10.
		/// </summary>
		None = 0, Cleared = 1, Changed = 2, Removing = 4, PluginAdded = 8, PluginChanged = 16, PluginRemoving = 32,
		PluginRenamed = 64, ParamAdded = 128, ParamChanged = 256, ParamRemoving = 512,
		TransactionStarted = 1024, TransactionFinishing = 2048, TransactionFinished = 4096,
	}

	[Flags]
	internal enum ChangeSetTypes { Added = 1, Renamed = 2, Modified = 4, Removed = 8 }

	// In the order of the Render component's quality picker.
	internal enum QualityPreset { Low, LowPlus, Medium, MediumPlus, High, HighPlus }

	internal enum InteractivityLevel { Low, Medium, High }

	internal enum GraphWalkingMode { }

	internal enum PluginPoolEvents { }

	internal struct MemoryUsage { }

	internal delegate void SceneDelegate(Scene scene);
	internal delegate bool ResolveFilePathDelegate(IDictionary<string, string> tokenToPath);
	internal delegate void ProgressDelegate(ulong item, ulong items);
	internal delegate bool QueryNameDelegate(string name, out string newName);
	internal delegate bool QueryDoExportDelegate(string paramName);

	internal class TransactionEventArgs : EventArgs
	{
		/// <summary>
		/// The native args pointer is accepted and not read.
		/// </summary>
		public TransactionEventArgs(IntPtr args) { }
	}

	internal class ParamEventArgs : PluginEventArgs
	{
		public ParamEventArgs(string token, IntPtr args) : base(token, args) { }
	}
}
