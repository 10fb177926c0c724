/*
 * Holds the product version parts as constants and joins them into a four-part dotted version
 * string whose last part is always zero.
 */
namespace VRayForGrasshopper
{
	static partial class VRayDefines
	{
		public const string ProductMajorVersion = "7";
		public const string ProductMinorVersion = "20";
		public const string ProductPatchVersion = "2";
		public const string ProductVersion = ProductMajorVersion + "." + ProductMinorVersion + "." + ProductPatchVersion + ".0";
	}
}
