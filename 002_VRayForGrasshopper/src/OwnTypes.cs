// The plug-in's own small interfaces, enums and holders that its files use.
using System.Collections.Generic;
using Rhino.Geometry;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
	public interface IHashable { int Hash { get; } }

	public interface IExtractable { void ExtractParameter(); }

	// Marks a parameter that "Show controls" may place a control beside.
	public interface IExtractableEx { }

	public interface IScatterModel
	{
		BoundingBox BoundingBox { get; }
		IEnumerable<Plugin> EnumScatterObjects(VRayRenderer renderer, PluginRegister register);
	}

	public interface IScatterAreaModifier
	{
		IEnumerable<Node> EnumScatterModifierObjects(VRayRenderer renderer, PluginRegister register);
	}

	public enum FilePickerType { Open, Save }

	public static class VRayDebugger { }

	public static class VRayForGrasshopperPlugin { }
}
