/*
 * Builds scenes from a scene file, or from change records sent as a connected host would send
 * them, and checks the resulting hierarchy, entities, bounds, materials, lights and global shader
 * values. Load starts the viewer on Viewer.Scene with extra records appended and waits until the
 * status reads Done. Send then queues later changes through NativeAPI and waits for that same
 * loader to reach Optimizing, so Load must come first. Theories run under both -dots and -nodots,
 * and the Drawn count reads entities in one mode and renderers in the other. At maps scene
 * coordinates through the loader's transform, because the camera record can scale and rotate that
 * root.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using selratia;
using Unity.Entities;
using Unity.Rendering;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using Action = colibri.Action;
using SceneManager = selratia.dots.SceneManager;

// Scene building from the records the scene library hands over, on both node managers.
[Collection("Viewer")]
public class SceneTests
{
    /// <summary>
    /// Identity rotation text placed inside Transform(...) records, so the nodes built from them
    /// are only translated.
    /// </summary>
    const string Identity = "Matrix(Vector(1, 0, 0), Vector(0, 1, 0), Vector(0, 0, 1))";

    /// <summary>Loads Viewer.Scene with the extra scene text from the start (-visionSceneFile) until it is built.</summary>
    internal static SceneLoader Load(string mode, string extra = "", params string[] options)
    {
        // The base scene goes to a fresh temp directory, and the test's records are appended after
        // its contents.
        var file = Viewer.Scene(Viewer.TempDir());
        File.AppendAllText(file, extra);
        // The caller's options come first, followed by the file and then the node-manager mode.
        var loader = Viewer.Start(options.Concat(new[] { "-visionSceneFile", file, mode }).ToArray());
        // Passing Status as the message shows how far loading got if it never reaches Done.
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"), Viewer.Status);
        // One frame runs after Done so the built objects are in place before the test reads them.
        UnityEngine.Player.Frame();
        return loader;
    }

    /// <summary>Sends changes as a connected host does (the records, then the progress) and runs the viewer through its optimisation pass.</summary>
    internal static void Send(SceneLoader loader, params Func<IPluginChangeHandler, PluginChangeResult>[] changes)
    {
        // Changes are queued in the order given, so a record that names another should come after
        // it in the same call.
        foreach (var c in changes)
            NativeAPI.Queue(c);
        // A progress record with current equal to total (1 of 1) marks the batch as complete,
        // which is what lets the loader move on to Optimizing.
        NativeAPI.Queue(h => h.Handle(Action.Create, new PluginChangeProgress { current = 1, total = 1 }));
        // Waits for the optimisation pass and then runs two more frames before returning.
        Assert.True(Viewer.RunUntil(() => loader.CurrentState.Value == SceneLoader.State.Optimizing));
        UnityEngine.Player.Frame();
        UnityEngine.Player.Frame();
    }

    /// <summary>What is drawn: entities with a mesh, or enabled renderers and instanced draws of this frame.</summary>
    static int Drawn(SceneLoader loader) => Graphics.drawn.Sum(d => d.Length == 4 && d[3] is Array a ? a.Length : 1) + (loader.appArgs.dots
        ? World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(typeof(RenderMesh)).CalculateEntityCount()
        : loader.GetComponentsInChildren<MeshRenderer>().Count(r => r.enabled && r.gameObject.activeInHierarchy));

    /// <summary>
    /// Bounds of everything the scene manager has placed, in world space.
    /// </summary>
    static Bounds Bounds(SceneLoader loader) => loader.GetComponent<SceneManager>().CalculateWorldBounds();
    /// <summary>
    /// Converts a point in scene coordinates to world coordinates, so the loader's scale, including
    /// a negative axis, and its rotation are respected.
    /// </summary>
    static Vector3 At(SceneLoader loader, float x, float y, float z) => loader.transform.TransformPoint(new Vector3(x, y, z));
    /// <summary>
    /// A unit-scale node, active, using quad and redMtl, and shifted by x along the x axis.
    /// </summary>
    static ColibriNode Node(string name, float x, string geometry = "quad") =>
        new ColibriNode { name = name, geometry = geometry, material = "redMtl", active = 1, worldMatrix = new Mat4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1, m03 = x } };

    [Theory, InlineData("-dots"), InlineData("-nodots")]
    public void NodesTakeTheirWorldMatricesAndVisibility(string mode)
    {
        var loader = Load(mode, $"Node hidden {{ geometry=quad; material=redMtl; visible=0; transform=Transform({Identity}, Vector(50, 0, 0)); }}\n");
        var bounds = Bounds(loader);
        // The first point lies in the base scene's content. The second lies just past the hidden
        // node's origin at x = 50, so the hidden node still counts in the bounds.
        Assert.True(bounds.Contains(At(loader, 2.5f, 0.5f, 1)) && bounds.Contains(At(loader, 50.5f, 0.5f, 0)));
        Assert.Equal(2, Drawn(loader)); // the hidden node is placed but not drawn
        var camera = GameObject.Find("Camera").transform; // at (0, -5, 1) looking along +y, z up: +x is on the right
        // A positive dot product means scene +x appears on the camera's right, so the axes are not
        // mirrored.
        Assert.True(Vector3.Dot(At(loader, 2, 0, 0) - camera.position, camera.right) > 0);
    }

    [Fact]
    public void ANodeNamedWithSpacesAndNoMaterialIsPlacedWithItsMesh() // as the plug-in's asset-library proxy writes it
    {
        // Quoted names keep their spaces, and a node with no material line must still receive its
        // mesh.
        var loader = Load("-nodots", $@"GeomStaticMesh ""Garden Bench_geom"" {{ vertices=ListVector(Vector(0, 0, 0), Vector(1, 0, 0), Vector(1, 1, 0)); faces=ListInt(0, 1, 2); }}
Node ""Garden Bench_node"" {{ geometry=""Garden Bench_geom""; transform=Transform({Identity}, Vector(5, 0, 0)); }}
");
        Assert.Equal("Garden Bench_geom", loader.transform.Find("Garden Bench_node").GetComponent<MeshFilter>().sharedMesh.name);
    }

    [Theory, InlineData("-dots"), InlineData("-nodots")]
    public void VRayAndBlendMaterialsAreBuiltFromTheirRecords(string mode)
    {
        var loader = Load(mode, $@"BRDFVRayMtl shiny {{ diffuse=Color(0, 0, 1); reflect=Color(1, 1, 1); reflect_glossiness=0.8; }}
MtlVRayBlend blend {{ base_material=redMtl; coat_materials=List(shiny); }}
Node blended {{ geometry=quad; material=blend; transform=Transform({Identity}, Vector(5, 0, 0)); }}
");
        // The two base nodes plus the blended node drawn twice: once for its base material and
        // once for its coat.
        Assert.Equal(4, Drawn(loader));
        if (mode == "-nodots")
            Assert.Equal(new[] { "redMtl", "shiny" }, loader.transform.Find("blended").GetComponentsInChildren<MeshRenderer>().SelectMany(r => r.sharedMaterials).Select(m => m.name));
    }

    [Fact]
    public void TextureActionsRetryUntilTheirMaterialComesAndTheRemapLutIsLoaded()
    {
        var loader = Load("-nodots");
        // 16 bytes serve both bitmaps: 2 × 2 pixels at 4 bytes each, and 4 × 1 RFloat values at 4
        // bytes each. The memory is freed only after the last Send, because both records point
        // into it.
        var pixels = Marshal.AllocHGlobal(16);
        var tex = new ColibriTexture { type = ColibriTexture.Type.Bitmap, Name = "late", uvMatrix = Mat4.Identity, bitmap = new ColibriBitmap { fileName = "late.png", width = 2, height = 2, data = pixels } };
        // The texture action arrives before lateMtl exists, so it has to wait until the material
        // is created in the next batch.
        Send(loader, h => h.Handle(Action.Create, new CbTextureAction { name = "late", matName = "lateMtl", matSlot = "diffuse", tex = tex }));
        var node = Node("lateNode", 5);
        node.material = "lateMtl";
        Send(loader, h => h.Handle(Action.Create, new ColibriMaterial { name = "lateMtl" }), h => h.Handle(Action.Create, node));
        // The 2-pixel width proves the late texture reached the diffuse_tex slot.
        Assert.Equal(2, loader.transform.Find("lateNode").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("diffuse_tex").width);

        var remap = new ColibriTexture { bitmap = new ColibriBitmap { width = 4, height = 1, data = pixels, type = ColibriBitmap.ColorType.RFloat } };
        // This reserved name routes the texture to the global remap LUT instead of to a material.
        Send(loader, h => h.Handle(Action.Create, new CbTextureAction { name = "CB|REMAP_LUT", tex = remap }));
        Marshal.FreeHGlobal(pixels);
        Assert.Equal(4, VRayMtl.GlobalRemapLUT.width);
    }

    [Fact]
    public void LodAndProxyNodesAreBuilt()
    {
        // A lod_type of 1 groups levels under lod_name, so lod0 and lod1 share "group". A lod_type
        // of 2 is the proxy, named "tri" here.
        string Level(string name, int type, int level, string lodName) => $"Node {name} {{ geometry=quad; material=redMtl; lod_type={type}; lod_name={lodName}; lod_level={level}; transform=Transform({Identity}, Vector(10, 0, 0)); }}\n";
        var loader = Load("-nodots", Level("lod0", 1, 0, "group") + Level("lod1", 1, 1, "group") + Level("proxy", 2, 0, "tri"));
        Assert.NotNull(loader.transform.Find("group").GetComponent<LODGroup>());
        Assert.NotNull(loader.transform.Find("proxy").GetComponent<LODGroup>());
    }

    [Theory, InlineData("-dots"), InlineData("-nodots")]
    public void InstancersDrawTheirNodesAtEachTransform(string mode)
    {
        var loader = Load(mode, $"Instancer inst {{ instances=List(List(node2, Transform({Identity}, Vector(0, 5, 0))), List(node2, Transform({Identity}, Vector(0, 9, 0))), List(node1, Transform({Identity}, Vector(0, 7, 0)))); }}\n");
        // The two base nodes plus one draw for each of the three instance transforms; node2
        // appears twice.
        Assert.Equal(2 + 3, Drawn(loader));
        Send(loader, h => h.Handle(Action.Delete, new Instancer { name = "inst" }));
        // Deleting the instancer removes all three of its draws and leaves the base nodes.
        Assert.Equal(2, Drawn(loader));
    }

    [Theory, InlineData("-dots", "1"), InlineData("-dots", "0"), InlineData("-nodots", "1")]
    public void GrassGrowsOnTheGround(string mode, string grassComputeShader)
    {
        // a y-up scene at meters_scale 1: the ground faces +y
        var loader = Load(mode, $@"SettingsUnitsInfo units {{ scene_upDir=Vector(0, 1, 0); }}
GeomStaticMesh ground {{ vertices=ListVector(Vector(0, 0, 0), Vector(0, 0, 9), Vector(9, 0, 0)); faces=ListInt(0, 1, 2); map_channels=List(List(0, ListVector(Vector(0, 0, 0), Vector(1, 0, 0), Vector(1, 1, 0)), ListInt(0, 1, 2))); }}
Node grass {{ geometry=ground; material=redMtl; fur=ground; fur_asset=""grass""; fur_length=0.2; transform=Transform({Identity}, Vector(0, 0, 0)); }}
", "-grassComputeShader", grassComputeShader);
        // With the compute shader off, grass is scattered per triangle as ScatterTriangle entities
        // and not drawn through Graphics.
        if (grassComputeShader == "0") // the ground's pieces, as entities the engine draws
            Assert.True(World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(typeof(selratia.dots.ScatterTriangle)).CalculateEntityCount() > 0);
        else
            Assert.True(Drawn(loader) > 2); // the grass is drawn besides the two nodes
    }

    [Theory, InlineData("1"), InlineData("0")]
    public void GrassGrowsOnAZUpGroundWhoseCameraIsWrittenLast(string grassComputeShader)
    {
        // the camera's record turns RootNode z-up: the grass must be grown with that root
        var file = Path.Combine(Viewer.TempDir(), "zup.vrscene");
        // The file is written whole rather than built on Viewer.Scene, so no base nodes exist. The
        // ground lies in the z = 0 plane, facing +z.
        File.WriteAllText(file, $@"GeomStaticMesh ground {{ vertices=ListVector(Vector(0, 0, 0), Vector(9, 0, 0), Vector(0, 9, 0)); faces=ListInt(0, 1, 2); map_channels=List(List(0, ListVector(Vector(0, 0, 0), Vector(1, 0, 0), Vector(1, 1, 0)), ListInt(0, 1, 2))); }}
Node grass {{ geometry=ground; fur=ground; fur_asset=""grass""; fur_length=0.2; transform=Transform({Identity}, Vector(0, 0, 0)); }}
RenderView view {{ transform=Transform(Matrix(Vector(1, 0, 0), Vector(0, 0, 1), Vector(0, -1, 0)), Vector(0, -5, 1)); }}
");
        var loader = Viewer.Start("-visionSceneFile", file, "-dots", "-grassComputeShader", grassComputeShader);
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"), Viewer.Status);
        UnityEngine.Player.Frame();
        if (grassComputeShader == "0")
            Assert.True(World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(typeof(selratia.dots.ScatterTriangle)).CalculateEntityCount() > 0);
        else
            Assert.NotEmpty(Graphics.drawn); // the grass's draw; the ground has no material, so no entity
    }

    [Theory, InlineData("-dots"), InlineData("-nodots")]
    public void PlanesDecalsAndClippersAreBuilt(string mode)
    {
        var loader = Load(mode, $@"GeomPlane floor {{ }}
Node ground {{ geometry=floor; material=redMtl; transform=Transform({Identity}, Vector(0, 0, 0)); }}
VRayClipper cut {{ transform=Transform({Identity}, Vector(0, 0, 0.5)); }}
BRDFDiffuse stickerBrdf {{ color=Color(0, 1, 0); }}
Decal sticker {{ base_material=redMtl; decal_material=stickerMtl; width=2; height=1; length=1; transform=Transform({Identity}, Vector(0, 0, 0)); }}
");
        Assert.True(Drawn(loader) > 2); // the plane besides the two nodes
        var projector = GameObject.Find("sticker").GetComponent<DecalProjector>();
        // The projector's size takes width, height and length in that order: 2, 1 and 1.
        Assert.Equal((new Vector3(2, 1, 1), "stickerMtl"), (projector.size, projector.material.name));
        // The single clipper shows up in the shader global count.
        Assert.Equal(1, Viewer.ShaderGlobal("VRayClipperCount"));
    }

    [Fact]
    public void APlaneWhoseBlendHasNoLayersAndAnEmptyGeometryBuildWithoutErrors()
    {
        var loader = Load("-nodots");
        // The layered material has no layers, and the geometry record has nothing but a name. Both
        // must be taken without an exception.
        Send(loader, h => h.Handle(Action.Create, new ColibriMaterial { name = "emptyBlend", type = MaterialType.Layered }),
            h => h.Handle(Action.Create, new ColibriNode { name = "ground", isInfinitePlane = 1, material = "emptyBlend", active = 1, worldMatrix = new Mat4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 } }),
            h => h.Handle(Action.Create, new ColibriGeometry { name = "empty" }));
        Assert.DoesNotContain("Exception", Viewer.Log.ToString());
        Assert.True(Drawn(loader) > 2); // the plane, with the fallback material, besides the two nodes
    }

    [Fact]
    public void DisplacedNodesTakeTheAmountAndTheirUvScale()
    {
        var loader = Load("-nodots", $@"GeomDisplacedMesh disp {{ mesh=quad; displacement_amount=5; max_subdivs=24; }}
Node bumpy {{ geometry=disp; material=redMtl; uv_scale=List(2, 3, 1, 1); transform=Transform({Identity}, Vector(5, 0, 0)); }}
");
        var renderer = loader.transform.Find("bumpy").GetComponent<MeshRenderer>();
        // The per-renderer values are read from the Renderer's private block field through
        // reflection.
        var block = (MaterialPropertyBlock)typeof(Renderer).GetField("block", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(renderer);
        // The displaced node keeps the quad mesh it wraps. Per-renderer properties carry the
        // amount, read as 0.5 for an amount of 5, and 3 layers for max_subdivs of 24, along with
        // the node's UV scale.
        Assert.Equal(("quad", 0.5f, 3, true), (renderer.GetComponent<MeshFilter>().sharedMesh.name, block.GetFloat("displacement_amount"), block.GetInt("displacement_layers"), block.HasProperty("node_uv_scale")));
    }

    [Fact]
    public void NodesArePlacedUnderTheirParent()
    {
        var loader = Load("-nodots", $"Node child {{ geometry=tri; material=redMtl; parent=node1; transform=Transform({Identity}, Vector(0, 3, 0)); }}\n");
        // A node with parent=node1 must be nested under node1's object, not under the loader.
        Assert.NotNull(loader.transform.Find("node1/child"));
    }

    [Fact]
    public void LightsOfEveryKindAreMadeByTheLightManager()
    {
        var dir = Viewer.TempDir();
        // A small IES file in the temp directory gives the LightIES record a real profile to load.
        File.WriteAllText(Path.Combine(dir, "lamp.ies"), "IESNA:LM-63-2002\nTILT=NONE\n1 1000 1 3 1 1 2 0 0 0\n1 1 100\n0 45 90\n0\n100 80 0\n");
        string L(string type, string name, string more) => $"{type} {name} {{ transform=Transform({Identity}, Vector(0, 0, 2)); intensity=5; {more} }}\n";
        var loader = Load("-nodots", L("LightSphere", "bulb", "radius=0.1;") + L("LightRectangle", "panel", "u_size=1; v_size=0.5;") + L("LightRectangle", "disc", "is_disc=1;")
            + L("LightSpot", "spot", "") + L("LightDirect", "direct", "") + L("LightIES", "ies", $"ies_file=\"{Path.Combine(dir, "lamp.ies")}\";"));
        HDAdditionalLightData Light(string name) => loader.transform.Find(name).GetComponent<HDAdditionalLightData>();
        // The expected types in order: sphere Point, rectangle Area, disc Area, spot Spot, direct
        // Directional, and IES Point with a cookie.
        Assert.Equal("Point Area Area Spot Directional Point", string.Join(" ", new[] { "bulb", "panel", "disc", "spot", "direct", "ies" }.Select(n => Light(n).type)));
        Assert.NotNull(Light("ies").cookie);
        // A sphere light also gets a visible bulb_sphere object next to it.
        Assert.NotNull(loader.transform.Find("bulb_sphere"));
    }

    [Fact]
    public void ReplacedLightsKeepTheirNewValuesWhenTheScaleChangesAndDeletedBulbsTakeTheirMaterial()
    {
        var loader = Load("-nodots", $"LightSphere bulb {{ transform=Transform({Identity}, Vector(0, 0, 2)); intensity=5; radius=0.1; }}\n");
        var lamp = new OmniLight { name = "lamp", transform = Mat4.Identity, color = new Vec3(1, 1, 1), intensity = 20, enabled = 1 };
        var camera = new selratia.Camera { name = "view", transform = Mat4.Identity, fovH = 0.8f, metersScale = 2, photometricScale = 0.002094395f, upAxis = new Vec3(0, 0, 1) };
        // The lamp and a camera with metersScale 2 arrive in one batch, so the lamp's intensity is
        // read after the scale change.
        Send(loader, h => h.Handle(Action.Replace, lamp), h => h.Handle(Action.Create, camera));
        float scaled = loader.transform.Find("lamp").GetComponent<HDAdditionalLightData>().intensity;
        Assert.DoesNotContain("Exception", Viewer.Log.ToString());
        Send(loader, h => h.Handle(Action.Replace, lamp));
        // Replacing the lamp again with the same record must give the same intensity, so the scale
        // is not applied twice.
        Assert.Equal(loader.transform.Find("lamp").GetComponent<HDAdditionalLightData>().intensity, scaled);

        var bulbMaterial = loader.transform.Find("bulb_sphere").GetComponent<MeshRenderer>().sharedMaterial;
        Send(loader, h => h.Handle(Action.Delete, new OmniLight { name = "bulb" }));
        Assert.Null(loader.transform.Find("bulb_sphere"));
        // Unity's == reports a destroyed object as null, so the bulb's material is destroyed along
        // with it.
        Assert.True(bulbMaterial == null);
    }

    [Fact]
    public void TheCameraRecordSetsTheAxesTheScaleAndTheView()
    {
        var loader = Load("-dots");
        // Places the camera at scene point (3, -5, 1). m12 and m21 swap the local y and z axes.
        var m = new Mat4 { m00 = 1, m12 = 1, m21 = -1, m33 = 1, m03 = 3, m13 = -5, m23 = 1 };
        Send(loader, h => h.Handle(Action.Create, new selratia.Camera { name = "view", transform = m, fovH = 0.8f, metersScale = 0.01f, upAxis = new Vec3(0, 0, 1) }));
        // A metersScale of 0.01 gives the loader a scale magnitude of 0.01, with the x axis
        // negated.
        Assert.Equal(new Vector3(-0.01f, 0.01f, 0.01f), loader.transform.localScale);
        Assert.True(Vector3.Angle(At(loader, 0, 0, 1) - At(loader, 0, 0, 0), Vector3.up) < 1e-3); // z up
        Assert.True((GameObject.Find("Camera").transform.position - At(loader, 3, -5, 1)).magnitude < 1e-4);
    }

    [Fact]
    public void SceneSettingsSetTheGammaTheOutputSizeAndTheAerialPerspective()
    {
        var loader = Load("-dots");
        var fog = new SceneSettings.VolumetricEnvironment { enabled = 1, visibilityRange = 10000, atmosphereHeight = 500, filterColor = new Vec3(1, 1, 1), lightMultiplier = 1 };
        Send(loader, h => h.Handle(Action.Create, new SceneSettings { gamma = 2.2f, outputSize = new IVec2 { x = 640, y = 360 }, colorMappingExposure = new Vec3(1, 1, 1), volumetricEnvironment = fog }));
        Assert.Equal(2.2f, VRayMtl.GlobalGamma);
        GameObject.Find("PostProcessing").GetComponent<Volume>().profile.TryGet(out Fog volume);
        // A visibility range of 10000 and an atmosphere height of 500 must come out as a mean free
        // path of 5000 and a base height of 1500.
        Assert.True(volume.active && volume.meanFreePath.value == 5000 && volume.baseHeight.value == 1500);
        Assert.Equal(640, GameObject.Find("Camera").GetComponent<CameraController>().SceneSettings.outputSize.x);
    }

    [Fact]
    public void CommandsClearAndFrameTheReadingAndCustomDataLoadsTheSettings()
    {
        var loader = Load("-nodots");
        var camera = GameObject.Find("Camera").GetComponent<CameraController>();
        camera.FlySpeed.Value = 9;
        // The settings are serialized while FlySpeed is 9 and then changed to 1, so loading them
        // back is visible.
        var settings = GameObject.Find("UI").GetComponent<SettingsPersister>().SerializeString();
        camera.FlySpeed.Value = 1;
        NativeAPI.Queue(h => h.Handle(Action.Create, new CbCommand { command = CbCommand.Command.CmdReloadFile }));
        NativeAPI.Queue(h => h.Handle(Action.Create, new CbCommand { command = CbCommand.Command.CmdReadFileStart }));
        NativeAPI.Queue(h => h.Handle(Action.Create, new CustomExporterData { name = "Settings", data = settings }));
        // A single frame handles all three commands: reload, start reading, and the Settings data.
        UnityEngine.Player.Frame();
        Assert.Equal("Reading scene", Viewer.Status);
        Assert.True(loader.GetComponent<SceneManager>().SceneEmpty());
        Assert.Equal(9, camera.FlySpeed.Value);
    }

    [Theory, InlineData("-dots"), InlineData("-nodots")]
    public void DeleteAndReplaceActionsChangeTheScene(string mode)
    {
        var loader = Load(mode);
        // node1 is replaced by a copy at x = 20 and node2 is deleted, so one draw remains, inside
        // the moved node's bounds.
        Send(loader, h => h.Handle(Action.Replace, Node("node1", 20)), h => h.Handle(Action.Delete, new ColibriNode { name = "node2" }));
        Assert.Equal(1, Drawn(loader));
        Assert.True(Bounds(loader).Contains(At(loader, 20.5f, 0.5f, 0)));
    }

    [Fact]
    public void AnimationsPlaySeekAndLoop()
    {
        var loader = Load("-dots");
        // 31 camera frames with x = i/3, running from 0 to 10.
        var frames = Enumerable.Range(0, 31).Select(i => new Mat4 { m00 = 1, m12 = 1, m21 = -1, m33 = 1, m03 = i / 3f, m13 = -5 }).ToArray();
        Send(loader, h => h.Handle(Action.Create, new colibri.Animation { name = "cam", pluginType = colibri.Animation.PluginType.Camera, propertyName = "transform", totalFrames = 31, matData = frames }));
        var animation = loader.GetComponent<AnimationController>();
        animation.Progress.Value = 0.5f;
        // Progress 0.5 of 31 frames is frame 15.5, which interpolates to x = 15.5/3, about 5.1667.
        // z is 0 because m23 is unset.
        Assert.True((GameObject.Find("Camera").transform.position - At(loader, 5.1667f, -5, 0)).magnitude < 0.01f);
        animation.LoopAnimation.Value = animation.Playing.Value = true;
        float last = 0;
        bool wrapped = false;
        // Passes once CurrentTime drops below its previous value, which means playback has wrapped
        // around to the start. The limit is 5000.
        Assert.True(Viewer.RunUntil(() => { wrapped |= animation.CurrentTime.Value < last; last = animation.CurrentTime.Value; return wrapped; }, 5000));
        // Looping keeps playback running after the wrap instead of stopping it.
        Assert.True(animation.Playing.Value);
    }
}
