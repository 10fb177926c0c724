// Namespaces that the plug-in's using lines name and that hold nothing.
namespace VRayForGrasshopper.Resources { }
namespace VRayForGrasshopper.Parameters { }
namespace VRayForGrasshopper.Extensions { }
namespace VRayForGrasshopper.Properties { }
namespace VRayForGrasshopper.Controls { }
namespace VRayForGrasshopper.Param { }
namespace VRayForGrasshopper.Converters.Plugins { }
