/*
 * Scatters model instances over target surfaces or along curves in V-Ray, and draws fast viewport
 * previews of the result. FetchTargets, FetchModels and FetchAreaModifiers each turn one group of
 * inputs into parallel lists. CreateScatter then writes those lists and the per-instance random
 * transform ranges into a GeomScatter plugin, which is wrapped in a GeomInstancer and a Node.
 * AddToRenderer and UpdateRenderer add or refresh the dependent goos first and only then call
 * CreateScatter, because the fetch methods look those plugins up through the register.
 * UpdatePreviewCache renders a copy into a volatile renderer, reads back the generated instances
 * and caches previews for the Draw methods.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Holds every scatter input as a public field. The owning component fills these fields, and
    /// the renderer and preview passes read them. Null entries in the target, model and area
    /// modifier lists are skipped everywhere they are used.
    /// </summary>
    class VRayScatterGoo
        : VRayGeometryGoo
    {
        /// <summary>
        /// Surfaces or curves to scatter on. Which of the two is used depends on scattering.Mode in
        /// FetchTargets.
        /// </summary>
        public List<VRayStaticGeometryGoo> targets;

        /// <summary>
        /// Positions in this list are the model numbers that UpdatePreviewCache uses to pick which
        /// model to draw for each instance.
        /// </summary>
        public List<IScatterModel> models;
        /// <summary>
        /// Cast to VRayScatterComponent.OriginMode in FetchModels. A value that matches no case
        /// leaves the pivot at the world origin.
        /// </summary>
        public int modelsOrigin;
        /// <summary>
        /// Matched to models by index. A model with no entry here gets a frequency of 1.
        /// </summary>
        public List<double> modelFrequencies;

        /// <summary>
        /// Null after construction, but FetchTargets, CreateScatter and AddToRenderer dereference
        /// it without a check, so it must be assigned before any of them runs.
        /// </summary>
        public VRayScatteringGoo scattering;

        public int instanceCountLimit;
        public int seed;

        public bool avoidCollisions;
        public double avoidCollisionsSpacing;

        /// <summary>
        /// Per-axis translation range. It is passed to the scatter as from and to vectors without
        /// conversion.
        /// </summary>
        public UVWInterval randomTranslation;
        public double translationStep;

        /// <summary>
        /// Per-axis rotation range in degrees. CreateScatter converts it to radians.
        /// </summary>
        public UVWInterval randomRotation;
        public double rotationStep;
        public double normalAlignment;

        public UVWInterval randomScale;
        public double scaleStep;

        public List<VRayScatteringAreaModifierGoo> areaModifiers;

        public bool camClipOn;
        public double camClipExtendView;
        /// <summary>
        /// Null turns near/far clipping off. A value supplies the near distance (Min) and the far
        /// distance (Max).
        /// </summary>
        public Interval? camClipThreshold;

        /// <summary>
        /// Defaults give no random translation, a full 0–360 turn around W, unit scale, a limit of
        /// 100000 instances and no camera clipping.
        /// </summary>
        public VRayScatterGoo(VRayComponent component, int iteration = 0)
            : base(component, iteration)
        {
            targets = new List<VRayStaticGeometryGoo>();

            models = new List<IScatterModel>();
            modelsOrigin = 0;
            modelFrequencies = new List<double>();

            scattering = null;

            instanceCountLimit = 100000;
            seed = 1;

            avoidCollisions = false;
            avoidCollisionsSpacing = 1.0;

            randomTranslation = new UVWInterval(new Interval(0.0, 0.0), new Interval(0.0, 0.0), new Interval(0.0, 0.0));
            translationStep = 0.0;

            randomRotation = new UVWInterval(new Interval(0.0, 0.0), new Interval(0.0, 0.0), new Interval(0.0, 360.0));
            rotationStep = 0.0;
            normalAlignment = 0.0;

            randomScale = new UVWInterval(new Interval(1.0, 1.0), new Interval(1.0, 1.0), new Interval(1.0, 1.0));
            scaleStep = 0.0;

            areaModifiers = new List<VRayScatteringAreaModifierGoo>();

            camClipOn = false;
            camClipExtendView = 10.0;
            camClipThreshold = null;
        }

        /// <summary>
        /// Target data in the two shapes the scatter accepts. Mesh targets are Node plugins. Spline
        /// targets are all curves flattened into one vertex list, with one count per curve so the
        /// list can be split again. For example, curves of 5 and 3 points give counts [5,3] and 8
        /// vertices.
        /// </summary>
        struct TargetResult
        {
            public List<object> meshTargets;
            public List<Vector> splineVertices;
            public List<int> splineVertexCounts;
        }

        /// <summary>
        /// In spline mode, each target's geometry is turned into a curve and then a polyline.
        /// Otherwise, every Node with geometry that is registered for the target's owner and
        /// iteration is collected. Those Nodes only exist once the target has been added to the
        /// renderer, which is why AddToRenderer adds the targets before calling CreateScatter.
        /// </summary>
        TargetResult FetchTargets(VRayRenderer renderer, PluginRegister register)
        {
            TargetResult result = new TargetResult()
            {
                meshTargets = new List<object>(),
                splineVertices = new List<Vector>(),
                splineVertexCounts = new List<int>(),
            };

            foreach (VRayStaticGeometryGoo tgt in targets)
            {
                if (tgt != null)
                {
                    // The mode is checked for each target, so within one call every target is read
                    // the same way.
                    if (scattering.Mode == VRayScatteringGoo.ScatteringMode.Spline)
                    {
                        Curve curve;

                        GH_Curve ghCurve = tgt.geometry as GH_Curve;
                        if(ghCurve != null)
                        {
                            curve = ghCurve.Value;
                        }
                        else
                        {
                            GH_Circle ghCircle = tgt.geometry as GH_Circle;
                            if (ghCircle != null)
                            {
                                curve = ghCircle.Value.ToNurbsCurve();
                            }
                            else
                            {
                                GH_Arc ghArc = tgt.geometry as GH_Arc;
                                if(ghArc != null)
                                {
                                    curve = ghArc.Value.ToNurbsCurve();
                                }
                                else
                                {
                                    GH_Line ghLine = tgt.geometry as GH_Line;
                                    if(ghLine != null)
                                    {
                                        curve = ghLine.Value.ToNurbsCurve();
                                    }
                                    else
                                    {
                                        GH_Rectangle ghRect = tgt.geometry as GH_Rectangle;
                                        if (ghRect != null)
                                        {
                                            curve = ghRect.Value.ToNurbsCurve();
                                        }
                                        else
                                        {
                                            // In spline mode, a geometry that is none of the five
                                            // curve-like types is dropped and adds no vertex
                                            // count.
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        // Approximates the curve with a 0.01 tolerance and a 5 degree angle
                        // tolerance. If this returns null, no count is added, so the counts and
                        // vertices still line up.
                        PolylineCurve polylineCurve = curve.ToPolyline(0.01, RhinoMath.ToRadians(5.0), 0.0, 0.0);
                        if(polylineCurve != null)
                        {
                            int vertexCount = polylineCurve.PointCount;

                            result.splineVertexCounts.Add(vertexCount);
                            // Grows the capacity once per curve so the vertex loop below does not
                            // reallocate for each point.
                            result.splineVertices.Capacity += vertexCount;

                            for (int i = 0; i < vertexCount; ++i)
                            {
                                Point3d pos = polylineCurve.Point(i);
                                result.splineVertices.Add(new Vector(pos.X, pos.Y, pos.Z));
                            }
                        }
                    }
                    else
                    {
                        // Nodes without geometry are skipped, so the only mesh targets sent to the
                        // scatter are nodes that have geometry.
                        foreach (Node node in register.EnumPluginsPerComponent<Node>(tgt.OwnerGuid, tgt.m_iteration, renderer))
                        {
                            if (node.Geometry != null)
                            {
                                result.meshTargets.Add(node);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// One usable model: its pivot point, its frequency factor and the plugins that make it up.
        /// </summary>
        struct ModelInput
        {
            public Point3d origin;
            public float factor;
            public IList<Plugin> objects;
        }

        /// <summary>
        /// Three parallel lists with one entry per plugin. A parent value of -1 marks a model's
        /// origin node. Each of that model's objects stores the index of its origin node.
        /// </summary>
        struct ModelResult
        {
            public List<object> modelPlugins;
            public List<int> modelParents;
            public List<float> modelFrequencies;
        }

        /// <summary>
        /// The first pass keeps only models that have objects and a valid bounding box, and
        /// computes their pivot and factor. The second pass lays each kept model out as an origin
        /// node followed by its objects.
        /// </summary>
        ModelResult FetchModels(VRayRenderer renderer, PluginRegister register)
        {
            List<ModelInput> modelInputs = new List<ModelInput>();
            for(int idx = 0; idx < models.Count; ++idx)
            {
                IScatterModel tgt = models[idx];
                if (tgt != null)
                {
                    Plugin[] objs = tgt.EnumScatterObjects(renderer, register).ToArray();
                    if (objs.Any())
                    {
                        BoundingBox bbox = tgt.BoundingBox;
                        if(bbox.IsValid)
                        {
                            // The index is the model's position in models, including skipped ones.
                            // For example, frequencies [2, 0.5] with three models give the third
                            // model 1.
                            float factor = idx < modelFrequencies.Count ? (float)modelFrequencies[idx] : 1.0f;

                            Point3d pivot = Point3d.Origin;
                            // BottomCenter uses the middle of the box's base, VolumeCenter uses
                            // its center, and Origin uses the world origin.
                            switch ((VRayScatterComponent.OriginMode)modelsOrigin)
                            {
                                case VRayScatterComponent.OriginMode.BottomCenter:
                                    pivot = bbox.PointAt(0.5, 0.5, 0.0);
                                    break;
                                case VRayScatterComponent.OriginMode.VolumeCenter:
                                    pivot = bbox.PointAt(0.5, 0.5, 0.5);
                                    break;
                                case VRayScatterComponent.OriginMode.Origin:
                                    pivot = Point3d.Origin;
                                    break;
                            }

                            modelInputs.Add(new ModelInput()
                            {
                                origin = pivot,
                                factor = factor,
                                objects = objs,
                            });
                        }
                    }
                }
            }

            ModelResult result = new ModelResult()
            {
                modelPlugins = new List<object>(modelInputs.Count * 2),
                modelParents = new List<int>(modelInputs.Count * 2),
                modelFrequencies = new List<float>(modelInputs.Count * 2),
            };

            foreach (ModelInput modelInput in modelInputs)
            {
                if (modelInput.objects.Any())
                {
                    // Named after the model's first object with "_origin" appended. Its transform
                    // is an identity matrix moved to the pivot, and this node becomes the parent
                    // of the model's objects.
                    Node originNode = FetchPlugin<Node>(renderer, register, modelInput.objects[0].GetName() + "_origin", true);
                    originNode.Transform = new VRay.Transform(new VRay.Matrix(1.0f), modelInput.origin.ToVRay());
                    result.modelPlugins.Add(originNode);
                    result.modelPlugins.AddRange(modelInput.objects);
                    result.modelFrequencies.Add(modelInput.factor);
                    result.modelFrequencies.AddRange(System.Linq.Enumerable.Repeat(modelInput.factor, modelInput.objects.Count));
                    result.modelParents.Add(-1);
                    // The count is read after the -1 has been added, so Count-1 is the origin
                    // node's index. Worked example: a model with objects a and b, then a model
                    // with object c, give plugins [o0,a,b,o1,c] and parents [-1,0,0,-1,3].
                    result.modelParents.AddRange(System.Linq.Enumerable.Repeat(result.modelParents.Count - 1, modelInput.objects.Count));
                }
            }

            return result;
        }

        /// <summary>
        /// Parallel lists with one entry per modifier plugin. A modifier's falloff, density, scale,
        /// axis and operation are repeated once for each plugin it contributes.
        /// </summary>
        struct AreaModifierResult
        {
            public List<object> plugins;
            public List<float> falloffsNear;
            public List<float> falloffsFar;
            public List<float> densities;
            public List<float> scales;
            public List<int> axes;
            public List<int> operations;
        }

        /// <summary>
        /// Each modifier contributes its own geometry Nodes. If it is static geometry of a
        /// curve-like type, it also contributes a GeomScatterSpline built from its polyline. Its
        /// settings are then repeated once for each contributed plugin.
        /// </summary>
        AreaModifierResult FetchAreaModifiers(VRayRenderer renderer, PluginRegister register)
        {
            AreaModifierResult result = new AreaModifierResult()
            {
                plugins = new List<object>(),
                falloffsFar = new List<float>(),
                falloffsNear = new List<float>(),
                densities = new List<float>(),
                scales = new List<float>(),
                axes = new List<int>(),
                operations = new List<int>(),
            };

            foreach(VRayScatteringAreaModifierGoo item in areaModifiers)
            {
                if(item != null)
                {
                    // Counts the plugins this modifier added, so the settings lists stay the same
                    // length as plugins. A modifier that contributes nothing adds no settings.
                    int count = 0;

                    foreach(Node plugin in item.modifier.EnumScatterModifierObjects(renderer, register))
                    {
                        if(plugin.Geometry != null)
                        {
                            result.plugins.Add(plugin);
                            ++count;
                        }
                    }

                    // A non-curve geometry leaves the curve null, and no spline plugin is made.
                    VRayStaticGeometryGoo gooGeom = item.modifier as VRayStaticGeometryGoo;
                    if(gooGeom != null)
                    {
                        Curve curve = null;

                        GH_Curve ghCurve = gooGeom.geometry as GH_Curve;
                        if (ghCurve != null)
                        {
                            curve = ghCurve.Value;
                        }
                        else
                        {
                            GH_Circle ghCircle = gooGeom.geometry as GH_Circle;
                            if (ghCircle != null)
                            {
                                curve = ghCircle.Value.ToNurbsCurve();
                            }
                            else
                            {
                                GH_Arc ghArc = gooGeom.geometry as GH_Arc;
                                if (ghArc != null)
                                {
                                    curve = ghArc.Value.ToNurbsCurve();
                                }
                                else
                                {
                                    GH_Line ghLine = gooGeom.geometry as GH_Line;
                                    if (ghLine != null)
                                    {
                                        curve = ghLine.Value.ToNurbsCurve();
                                    }
                                    else
                                    {
                                        GH_Rectangle ghRect = gooGeom.geometry as GH_Rectangle;
                                        if (ghRect != null)
                                        {
                                            curve = ghRect.Value.ToNurbsCurve();
                                        }
                                    }
                                }
                            }
                        }
 
                        if(curve != null)
                        {
                            PolylineCurve polylineCurve = curve.ToPolyline(0.01, RhinoMath.ToRadians(5.0), 0.0, 0.0);
                            if (polylineCurve != null)
                            {
                                int vertexCount = polylineCurve.PointCount;
                                List<Vector> splineVertices = new List<Vector>(vertexCount);
                                for (int i = 0; i < vertexCount; ++i)
                                {
                                    Point3d pos = polylineCurve.Point(i);
                                    splineVertices.Add(new Vector(pos.X, pos.Y, pos.Z));
                                }

                                // The name combines the modifier's owner and its position in
                                // areaModifiers. IndexOf returns the first match, so the same
                                // instance listed twice maps to one name.
                                GeomScatterSpline splineModifier = FetchPlugin<GeomScatterSpline>(renderer, register, $"{item.OwnerGuid}_{areaModifiers.IndexOf(item)}_am_spline", true);
                                splineModifier.Vertices = splineVertices;
                                result.plugins.Add(splineModifier);
                                ++count;
                            }
                        }
                    }

                    // The falloff interval's T0 becomes the near falloff and T1 becomes the far
                    // falloff.
                    result.falloffsNear.AddRange(System.Linq.Enumerable.Repeat((float)item.falloff.T0, count));
                    result.falloffsFar.AddRange(System.Linq.Enumerable.Repeat((float)item.falloff.T1, count));
                    result.densities.AddRange(System.Linq.Enumerable.Repeat((float)item.density, count));
                    result.scales.AddRange(System.Linq.Enumerable.Repeat((float)item.scale, count));
                    result.axes.AddRange(System.Linq.Enumerable.Repeat(item.axis, count));
                    result.operations.AddRange(System.Linq.Enumerable.Repeat(item.operation, count));
                }
            }

            return result;
        }

        /// <summary>
        /// Gathers targets, models and modifiers, then fills a fixed-name GeomScatter, a
        /// GeomInstancer that uses it as its generator, and a Node that shows that instancer. It
        /// returns the scatter so callers can take its name.
        /// </summary>
        GeomScatter CreateScatter(VRayRenderer renderer, PluginRegister register)
        {
            TargetResult tgts = FetchTargets(renderer, register);
            ModelResult mdls = FetchModels(renderer, register);
            AreaModifierResult ams = FetchAreaModifiers(renderer, register);

            GeomScatter scatter = FetchPlugin<GeomScatter>(renderer, register, "scatter", true);
            scatter.InstanceCountLimit = instanceCountLimit;
            scatter.Seed = seed;
            scatter.AvoidCollisions = avoidCollisions;
            scatter.AvoidCollisionsSpacing = (float)avoidCollisionsSpacing;

            scatter.TransformsTranslationFrom = new Vector(randomTranslation.U0, randomTranslation.V0, randomTranslation.W0);
            scatter.TransformsTranslationTo = new Vector(randomTranslation.U1, randomTranslation.V1, randomTranslation.W1);
            scatter.TransformsTranslationStep = (float)translationStep;

            // Degrees become radians. The default W range of 0–360 becomes 0 to about 6.283.
            scatter.TransformsRotationFrom = new Vector(RhinoMath.ToRadians(randomRotation.U0), RhinoMath.ToRadians(randomRotation.V0), RhinoMath.ToRadians(randomRotation.W0));
            scatter.TransformsRotationTo = new Vector(RhinoMath.ToRadians(randomRotation.U1), RhinoMath.ToRadians(randomRotation.V1), RhinoMath.ToRadians(randomRotation.W1));
            scatter.TransformsRotationStep = (float)rotationStep;
            scatter.TransformsRotationNormalAlignment = (float)normalAlignment;

            scatter.TransformsScaleFrom = new Vector(randomScale.U0, randomScale.V0, randomScale.W0);
            scatter.TransformsScaleTo = new Vector(randomScale.U1, randomScale.V1, randomScale.W1);
            scatter.TransformsScaleStep = (float) scaleStep;

            scatter.Targets = tgts.meshTargets;
            // Every mesh target gets a factor of 1.0, one per target.
            scatter.TargetFactors = Enumerable.Repeat(1.0f, tgts.meshTargets.Count).ToArray();
            scatter.SplineVertices = tgts.splineVertices;
            scatter.SplineVertexCounts = tgts.splineVertexCounts;

            scatter.Models = mdls.modelPlugins;
            scatter.ModelParents = mdls.modelParents;
            scatter.ModelFrequencies = mdls.modelFrequencies;

            scatter.AreaModifiers = ams.plugins;
            scatter.AreaModifiersFalloffNear = ams.falloffsNear;
            scatter.AreaModifiersFalloffFar = ams.falloffsFar;
            scatter.AreaModifiersDensity = ams.densities;
            scatter.AreaModifiersScale = ams.scales;
            scatter.AreaModifiersAxis = ams.axes;
            scatter.AreaModifiersOperation = ams.operations;

            // The scattering mode is passed as its integer value.
            scatter.ScatterType = (int)scattering.Mode;

            scatter.CameraClippingEnabled = camClipOn;
            scatter.CameraClippingExtendView = (float)camClipExtendView;
            scatter.CameraClippingNearFarEnabled = camClipThreshold.HasValue;
            // For example, a threshold of [5, 50] gives near 5 and far 50. Without a threshold,
            // near/far is disabled and both distances are 0.
            scatter.CameraClippingNearDistance = camClipThreshold.HasValue ? (float)camClipThreshold.Value.Min : 0.0f;
            scatter.CameraClippingFarDistance = camClipThreshold.HasValue ? (float)camClipThreshold.Value.Max : 0.0f;

            // Runs after all of the fields above have been set on the scatter.
            scattering.ApplyToScatter(scatter, renderer, register);

            GeomInstancer instancer = FetchPlugin<GeomInstancer>(renderer, register, "scatter_instancer", true);
            instancer.UseRayserver = false;
            instancer.InstancesGenerator = scatter;

            Node node = FetchPlugin<Node>(renderer, register, "scatter_node", true);
            node.Geometry = instancer;
            node.Transform = new VRay.Transform(1.0f);
            node.Visible = true;
            // The material is found by the default material's principal plugin name, so that
            // material has to be in the renderer first. AddToRenderer ensures this.
            node.Material = renderer.GetPlugin(VRayScatterComponent.DefaultMaterial.PrincipalPluginName);
            return scatter;
        }

        /// <summary>
        /// Adds the targets, models, area modifiers, default material and scattering first, then
        /// builds the scatter and records its name as this goo's principal plugin. It returns early
        /// when BeginAddToRenderer reports false.
        /// </summary>
        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            foreach (VRayStaticGeometryGoo tgt in targets)
            {
                if(tgt != null)
                {
                    tgt.AddToRenderer(renderer, register);
                }
            }

            foreach(IScatterModel mdl in models)
            {
                // Only models that are also VRayGoo are added to the renderer here.
                VRayGoo goo = mdl as VRayGoo;
                if(goo != null)
                {
                    goo.AddToRenderer(renderer, register);
                }
            }

            foreach(VRayScatteringAreaModifierGoo am in areaModifiers)
            {
                if(am != null)
                {
                    am.AddToRenderer(renderer, register);
                }
            }

            VRayScatterComponent.DefaultMaterial.AddToRenderer(renderer, register);
            scattering.AddToRenderer(renderer, register);
            PrincipalPluginName = CreateScatter(renderer, register).GetName();

            EndAddToRenderer(renderer, register);
        }

        /// <summary>
        /// Refreshes only the inputs whose parameters changed, then always rebuilds the scatter,
        /// because any field may have changed.
        /// </summary>
        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            // Unregisters what this goo registered for its owner and iteration before the rebuild
            // below.
            register.Unregister(OwnerGuid, m_iteration, renderer);

            if (IsParamChanged(VRayScatterComponent.Inputs.Targets))
            {
                foreach (VRayStaticGeometryGoo tgt in targets)
                {
                    if (tgt != null)
                    {
                        tgt.UpdateRenderer(renderer, register);
                    }
                }
            }

            if (IsParamChanged(VRayScatterComponent.Inputs.Models))
            {
                foreach (IScatterModel mdl in models)
                {
                    VRayGoo goo = mdl as VRayGoo;
                    if (goo != null)
                    {
                        goo.UpdateRenderer(renderer, register);
                    }
                }
            }

            if (IsParamChanged(VRayScatterComponent.Inputs.AreaModifiers))
            {
                foreach (VRayScatteringAreaModifierGoo am in areaModifiers)
                {
                    if (am != null)
                    {
                        am.UpdateRenderer(renderer, register);
                    }
                }
            }

            if (IsParamChanged(VRayScatterComponent.Inputs.Scattering))
            {
                scattering.UpdateRenderer(renderer, register);
            }

            // The return value is not needed here, since PrincipalPluginName was set when the goo
            // was added.
            CreateScatter(renderer, register);
            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// One full-model preview: a model's own preview data plus the instance transform to draw
        /// it with.
        /// </summary>
        struct ModelFullPreview
        {
            public IGH_PreviewData previewData;
            public Rhino.Geometry.Transform transform;
        }

        /// <summary>
        /// Holds previews in a form that depends on previewType: ModelFullPreview values, Box
        /// values or Point3d values. The Draw methods cast the previews according to that type.
        /// </summary>
        sealed class LocalPreviewCache
            : PreviewCache
        {
            public bool adaptiveCount;
            public VRayScatterComponent.PreviewTypes previewType;
            public object[] previews;
        }

        /// <summary>
        /// Adds a memberwise copy to a volatile renderer with a new register, so this goo's own
        /// registrations are not touched. It then reads the instances the scatter generated and
        /// turns up to the allowed count of them into previews. MemberwiseClone is shallow, so the
        /// copy shares this goo's lists.
        /// </summary>
        public override PreviewCache UpdatePreviewCache()
        {

            VRayRenderer volatileRenderer = VRayGlobal.GetVolatileRenderer();
            (MemberwiseClone() as VRayScatterGoo).AddToRenderer(volatileRenderer, new PluginRegister());
            GeomScatter scatter = volatileRenderer.GetInstanceOf<GeomScatter>();
            // Turned off so previews also show instances outside the camera view.
            scatter.CameraClippingEnabled = false;
            var topoData = GeomUtils.ReadScatterData(scatter);
            var modelParents = scatter.ModelParents;

            // Numbers origin nodes in order. Parents [-1,0,0,-1,3] give {0:0, 3:1}.
            Dictionary<int, int> models2Objects = new Dictionary<int, int>();
            for (int i = 0; i < modelParents.Count; i++)
            {
                if (modelParents[i] == -1)
                {
                    models2Objects[i] = models2Objects.Count;
                }
            }

            // Maps every object index to its model number through its parent. The example above
            // gives {1:0, 2:0, 4:1}.
            Dictionary<int, int> map2 = new Dictionary<int, int>();
            for (int i = 0; i < modelParents.Count; i++)
            {
                var parentIndex = modelParents[i];
                if (parentIndex != -1 && !map2.ContainsKey(i))
                {
                    map2[i] = models2Objects.TryGetValue(parentIndex, out var objectIndex)
                        ? objectIndex
                        : parentIndex;
                }
            }

            // Any model number that no object maps to is added as a key that maps to itself.
            var unmappedIndices = new HashSet<int>(models2Objects.Values);
            unmappedIndices.ExceptWith(map2.Values);
            foreach (var idx in unmappedIndices)
            {
                map2[idx] = idx;
            }

            var owner = Owner as VRayScatterComponent;
            // Counts the instances whose topo entry has a mapping, scales that by the component's
            // PreviewMultiplier, and caps it at the length of both the topo list and the
            // transforms list. For example, 1000 mapped instances with a multiplier of 0.1 give
            // 100.
            var count = topoData.topo.Count(index => map2.ContainsKey(index));
            count = Math.Min((int)(count * owner.PreviewMultiplier), Math.Min(topoData.topo.Count, topoData.transforms.Count));
            var data = new List<object>(count);
            BoundingBox accBBox = BoundingBox.Unset;
            // Caches each model's bounding box so it is read once per model, not once per
            // instance.
            Dictionary<object, BoundingBox> modelBoundingBoxes = new Dictionary<object, BoundingBox>();

            for (int i = 0; i < topoData.topo.Count; i++)
            {
                // Instances whose topo entry has no mapping are not previewed.
                if (!map2.TryGetValue(topoData.topo[i], out int modelIdx))
                {
                    continue;
                }

                var transform = topoData.transforms[i].ToRhino();
                var model = models[modelIdx];
                if (model != null)
                {
                    switch (owner.PreviewType)
                    {
                        case VRayScatterComponent.PreviewTypes.Full:
                            // Only models that can preview themselves contribute in full mode.
                            if (model is IGH_PreviewData preview)
                            {
                                data.Add(new ModelFullPreview()
                                {
                                    previewData = preview,
                                    transform = transform,
                                });

                                var clippingBox = preview.ClippingBox;
                                // The model's clipping box is moved to the instance so accBBox
                                // covers every drawn instance.
                                clippingBox.Transform(transform);
                                accBBox.Union(clippingBox);
                            }

                            break;

                        case VRayScatterComponent.PreviewTypes.BoundingBoxes:
                            if (!modelBoundingBoxes.TryGetValue(model, out var bbox))
                            {
                                bbox = model.BoundingBox;
                                modelBoundingBoxes.Add(model, bbox);
                            }
                            var box = new Box(bbox);
                            // If the box cannot be transformed, that instance is skipped.
                            if (box.Transform(transform))
                            {
                                data.Add(box);
                                accBBox.Union(box.BoundingBox);
                            }

                            break;
                        case VRayScatterComponent.PreviewTypes.Points:
                            if (!modelBoundingBoxes.TryGetValue(model, out var bbox2))
                            {
                                bbox2 = model.BoundingBox;
                                modelBoundingBoxes.Add(model, bbox2);
                            }

                            // Uses the bottom center of the model's box, the same point as the
                            // BottomCenter pivot.
                            var center = bbox2.PointAt(0.5, 0.5, 0.0);
                            center.Transform(transform);
                            data.Add(center);
                            accBBox.Union(center);

                            break;
                    }

                    // Stops scanning instances once the preview count is reached.
                    if (data.Count >= count)
                    {
                        break;
                    }
                }
            }

            return new LocalPreviewCache()
            {
                adaptiveCount = owner.AdaptiveCount,
                previews = data.ToArray(),
                previewType = owner.PreviewType,
                boundingBox = accBBox,
            };
        }

        /// <summary>
        /// Draws meshes only in full mode. Each model is drawn under its instance transform,
        /// combined with the current model transform, which is pushed before the draw and popped
        /// after it.
        /// </summary>
        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if(this.PreviewCache is LocalPreviewCache cache && cache.previewType == VRayScatterComponent.PreviewTypes.Full)
            {
                if(cache.adaptiveCount)
                {
                    // In adaptive mode the time is checked after each draw, so drawing stops after
                    // the first model that finishes past one second.
                    System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();

                    foreach (ModelFullPreview preview in cache.previews)
                    {
                        args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * preview.transform);
                        preview.previewData.DrawViewportMeshes(args);
                        args.Pipeline.PopModelTransform();

                        if (stopWatch.Elapsed.TotalSeconds > 1.0)
                            break;
                    }
                }
                else
                {
                    foreach (ModelFullPreview preview in cache.previews)
                    {
                        args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * preview.transform);
                        preview.previewData.DrawViewportMeshes(args);
                        args.Pipeline.PopModelTransform();
                    }
                }
            }
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Returns when there is no local cache or it holds no previews.
            if (!(this.PreviewCache is LocalPreviewCache cache) || cache.previews == null) return;
            switch (cache.previewType)
            {
                case VRayScatterComponent.PreviewTypes.Full:
                    if(cache.adaptiveCount)
                    {
                        System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();

                        foreach (ModelFullPreview preview in cache.previews)
                        {
                            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * preview.transform);
                            preview.previewData.DrawViewportWires(args);
                            args.Pipeline.PopModelTransform();

                            if (stopWatch.Elapsed.TotalSeconds > 1.0)
                                break;
                        }
                    }
                    else
                    {
                        foreach (ModelFullPreview preview in cache.previews)
                        {
                            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * preview.transform);
                            preview.previewData.DrawViewportWires(args);
                            args.Pipeline.PopModelTransform();
                        }
                    }
                    break;

                case VRayScatterComponent.PreviewTypes.BoundingBoxes:
                    // In this mode the cache holds Box values, so the cast matches what
                    // UpdatePreviewCache stored.
                    foreach (Box box in cache.previews)
                    {
                        args.Pipeline.DrawBox(box, args.Color, 1);
                    }
                    break;

                case VRayScatterComponent.PreviewTypes.Points:
                    // Draws all points in one call, using the display's point style and radius.
                    args.Pipeline.DrawPoints(cache.previews.Cast<Point3d>(), args.Pipeline.DisplayPipelineAttributes.PointStyle, args.Pipeline.DisplayPipelineAttributes.PointRadius, args.Color);
                    break;
            }
        }

        /// <summary>
        /// Marks this goo and every input it depends on as active, including the shared default
        /// material. Unlike AddToRenderer, this method checks scattering for null here.
        /// </summary>
        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);

            foreach(VRayStaticGeometryGoo tgt in targets)
            {
                if (tgt != null)
                {
                    tgt.FillActiveComponents(componentIterations);
                }
            }

            foreach (IScatterModel mdl in models)
            {
                VRayGoo goo = mdl as VRayGoo;
                if(goo != null)
                {
                    goo.FillActiveComponents(componentIterations);
                }
            }

            foreach(VRayScatteringAreaModifierGoo am in areaModifiers)
            {
                if (am != null)
                {
                    am.FillActiveComponents(componentIterations);
                }
            }

            if(scattering != null)
            {
                scattering.FillActiveComponents(componentIterations);
            }

            VRayScatterComponent.DefaultMaterial.FillActiveComponents(componentIterations);
        }

        /// <summary>
        /// Yields every input field for the parameter hash. A field left out of this sequence does
        /// not contribute to the hash.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return targets;

                yield return models;
                yield return modelsOrigin;
                yield return modelFrequencies;

                yield return scattering;

                yield return instanceCountLimit;
                yield return seed;

                yield return avoidCollisions;
                yield return avoidCollisionsSpacing;

                yield return randomTranslation;
                yield return translationStep;

                yield return randomRotation;
                yield return rotationStep;
                yield return normalAlignment;

                yield return randomScale;
                yield return scaleStep;

                yield return areaModifiers;

                yield return camClipOn;
                yield return camClipExtendView;
                yield return camClipThreshold;
            }
        }
    }
}
