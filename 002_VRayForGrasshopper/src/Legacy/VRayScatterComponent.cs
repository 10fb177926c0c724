/*
 * Upgrades the legacy scatter component. From index 3 onward inputs shift up by one, which leaves
 * new input 3 without a connection. Both outputs are carried over. The two settings that are not
 * parameters, adaptive count and preview multiplier, are copied as properties. The legacy class
 * keeps those settings across save and load through Write and Read, under fixed keys.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatterComponentUpgrader : VRayComponentUpgrader
    {
        public VRayScatterComponentUpgrader()
            : base(new DateTime(2022, 2, 3), "6E833B62-B250-4228-A43F-DCE06536F3EC", "CE29226E-70EB-4338-8617-B8B293A6DC9D")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var component = target as VRayScatterComponent;
            var newComponent = new VRayScatterComponent2();

            // Example: old input 3, the bbox-free geom_source picker, goes to new input 4, and old
            // input 10, map_channels, goes to new input 11.
            RewireIncomming(component, newComponent, new int[,]
            {
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 4 },
                { 4, 5 },
                { 5, 6 },
                { 6, 7 },
                { 7, 8 },
                { 8, 9 },
                { 9, 10 },
                { 10, 11 },
            });

            // Unlike the other upgraders, this one maps two outputs: the generic result and the
            // transform tree.
            RewireOutgoing(component, newComponent, new int[,]
            {
                { 0, 0 },
                { 1, 1 },
            });

            // These values live outside the parameters, so rewiring does not carry them. Without
            // these lines the new component would start with its own defaults.
            newComponent.AdaptiveCount = component.AdaptiveCount;
            newComponent.PreviewMultiplier = component.PreviewMultiplier;

            return Replace(document, component, newComponent);
        }
    }

    public class VRayScatterComponent : VRayComponent
    {
        public VRayScatterComponent()
            : base("Scatter", "Geometry", "6E833B62-B250-4228-A43F-DCE06536F3EC", Resource.Scatter)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddTransformParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.tree);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Rows in the upgrader refer to these by position, 0 to 10, in registration order.
            pManager.AddIntegerParameter("seed", "seed", "Random seed", GH_ParamAccess.item);
            pManager.AddBooleanParameter("prob_var_by_col", "prob_var_by_col", "Use color layer for probability variation", GH_ParamAccess.item);
            pManager.AddNumberParameter("prob_var_mult", "prob_var_mult", "Probability variation multiplier", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "geom_source", "geom_source", "Geometry source input", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "up_vector", "up_vector", "Up vector", GH_ParamAccess.item);
            pManager.AddIntervalParameter("rot_var", "rot_var", "Mesh geometry rotation variation (up vector local space)", GH_ParamAccess.item);
            pManager.AddIntervalParameter("scale_var", "scale_var", "Random scale variation", GH_ParamAccess.item);

            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "bbox_mode", "bbox_mode", "Bounding box source mode", GH_ParamAccess.item);


            pManager.AddNumberParameter("cull_index", "cull_index", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("exclusion_nodes", "exclusion_nodes", "Nodes whose bounding box will be excluded from scatter", GH_ParamAccess.list);

            pManager.AddGenericParameter("map_channels", "map_channels", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// The base state is written first, then the two settings. The result is true even when
        /// base.Write reports failure.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetSingle("Preview Mult", PreviewMultiplier);
            writer.SetBoolean("Adaptive Count", AdaptiveCount);
            return true;
        }

        /// <summary>
        /// The keys must match those in Write exactly. Both settings are overwritten here, so the
        /// property defaults below hold only for a component that was never read.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            PreviewMultiplier = reader.GetSingle("Preview Mult");
            AdaptiveCount = reader.GetBoolean("Adaptive Count");
            return true;
        }

        /// <summary>
        /// Whether the point count should change by size of geometry or not
        /// </summary>
        public bool AdaptiveCount { get; set; } = false;

        /// <summary>
        /// Viewport Density multiplier
        /// </summary>
        public float PreviewMultiplier { get; set; } = 1.0f;
    }
}
