// The viewer's start: does the engine's part (the scene it would load holds the objects the scripts find by name, with their components) and runs the player loop until Application.Quit.
using System;
using System.IO;
using System.Linq;
using ShaderRefs = selratia.ShaderRefs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

public static class Program
{
    // The scripts read the command line themselves (AppArgs.Parse), so it passes through unchanged.
    public static int Main(string[] args)
    {
        int log = Array.FindIndex(args, a => a.Equals("-logFile", StringComparison.OrdinalIgnoreCase));
        if (log >= 0 && log + 1 < args.Length)
        {
            var writer = new StreamWriter(args[log + 1]) { AutoFlush = true };
            Console.SetOut(writer);
            Console.SetError(writer);
        }
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; Application.Quit(); };
        BuildScene();
        return UnityEngine.Player.Run();
    }

    public static void BuildScene()
    {
        LayerMask.names[8] = "Custom UI";
        LayerMask.names[9] = "Post Processing";
        // the two prefabs' content: a decal projector, and the grass blade's mesh
        var decal = Resources.Load<GameObject>("DecalPrefab");
        decal.AddComponent<DecalProjector>();
        var grass = Resources.Load<GameObject>("3D/vgrass_02/asset");
        grass.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "grass" };
        grass.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("VRayMtl");

        // created in this order because Awake runs as a component is added: the camera's scripts look up the others
        var root = new GameObject("RootNode", typeof(SceneLoader), typeof(AnimationController));
        root.transform.localScale = new Vector3(-1, 1, 1); // what SceneLoader.UpdateMetersScale gives at meters_scale 1
        root.AddComponent<selratia.dots.SceneManager>().DecalPrefab = decal;
        var sun = new GameObject("Sun", typeof(Light), typeof(HDAdditionalLightData));
        sun.GetComponent<Light>().type = LightType.Directional;
        sun.GetComponent<HDAdditionalLightData>().type = HDLightType.Directional;
        sun.AddComponent<EnvironmentController>();
        var ui = new GameObject("UI", typeof(Canvas), typeof(CanvasScaler), typeof(UIController), typeof(SettingsPersister), typeof(ColorCorrectionsUI));
        new GameObject("info_status", typeof(Text)).transform.SetParent(ui.transform, false);
        var sky = new[] { typeof(VisualEnvironment), typeof(LightDome), typeof(PhysicallyBasedSky), typeof(GradientSky), typeof(VisionCloudSettings) };
        Volume("Environment", sky);
        Volume("Background", sky.Append(typeof(Exposure)).ToArray());
        Volume("PostProcessing", typeof(LiftGammaGain), typeof(HDShadowSettings), typeof(ScreenSpaceReflection), typeof(Bloom), typeof(VRayWhiteBalance), typeof(Vignette),
            typeof(Fog), typeof(Tonemapping), typeof(ColorAdjustments), typeof(WhiteBalance), typeof(DepthOfField), typeof(ChromaticAberration)).gameObject.layer = LayerMask.NameToLayer("Post Processing");
        new GameObject("ShaderRefs").AddComponent<ShaderRefs>().InstantiateGrass = Resources.Load<ComputeShader>("InstantiateGrass");
        var target = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        target.name = "TargetSphere";
        target.layer = LayerMask.NameToLayer("Custom UI");
        target.GetComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("TargetSphereMtl");
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("Tools", typeof(InputManager), typeof(MeasurementTool), typeof(ReflectionUpdater), typeof(ResolutionChangeListener));
        new GameObject("Camera", typeof(Camera), typeof(HDAdditionalCameraData), typeof(CameraController), typeof(FPSController)) { tag = "MainCamera" };
    }

    static Volume Volume(string name, params Type[] components)
    {
        var volume = new GameObject(name).AddComponent<Volume>();
        volume.profile.components.AddRange(components.Select(t => (VolumeComponent)Activator.CreateInstance(t)));
        return volume;
    }
}
