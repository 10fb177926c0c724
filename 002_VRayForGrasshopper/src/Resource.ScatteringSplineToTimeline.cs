/*
 * Serves localized text and icon images to the plug-in's nodes through static read-only
 * properties, each of which passes one fixed key plus resourceCulture to the class's
 * ResourceManager. Text properties call GetString, and image properties call GetObject and cast
 * the result to a Bitmap. None of the getters keeps a copy, so every read repeats the lookup and
 * reflects whatever resourceCulture holds at that moment. Keys are built as node, then input, then
 * Name, Nickname or Description, with Option, Error and Menu segments marking choice labels,
 * messages and menu items.
 */
namespace VRayForGrasshopper {
    public partial class Resource {
        
        /// <summary>
        /// The literal passed to GetString is the property name itself, and every property keeps
        /// this one-to-one match. Renaming a property or a resource entry on only one side makes
        /// the lookup stop finding its text.
        /// </summary>
        public static string ScatteringSpline_Name {
            // Only a getter is present, so callers can read the text but never assign it; the
            // resource table is the one place where the wording changes.
            get {
                // Passing resourceCulture on each call ties the lookup to that member's current
                // value, so a culture change takes effect on the very next read; nothing here has
                // to be reset or reloaded.
                return ResourceManager.GetString("ScatteringSpline_Name", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name and Nickname come as a pair for each node and for each input, a long label and a
        /// short one. Both resolve through the same lookup path, and only the key differs.
        /// </summary>
        public static string ScatteringSpline_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSpline_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Input-level keys put the input's name between the node stem and the suffix, so
        /// ScatteringSpline plus Offset plus Description gives the key read here. The same
        /// composition holds for every triad in the class.
        /// </summary>
        public static string ScatteringSpline_Offset_Description {
            get {
                return ResourceManager.GetString("ScatteringSpline_Offset_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three Offset entries sit side by side. When adding an input, add its Description,
        /// Name and Nickname keys together with three matching properties, so the set stays
        /// complete and consistent with the others.
        /// </summary>
        public static string ScatteringSpline_Offset_Name {
            get {
                return ResourceManager.GetString("ScatteringSpline_Offset_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSpline_Offset_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSpline_Offset_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Spacing set repeats the Offset layout exactly and differs only in the middle segment
        /// of the key. The spline node's entries end with this set.
        /// </summary>
        public static string ScatteringSpline_Spacing_Description {
            get {
                return ResourceManager.GetString("ScatteringSpline_Spacing_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSpline_Spacing_Name {
            get {
                return ResourceManager.GetString("ScatteringSpline_Spacing_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSpline_Spacing_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSpline_Spacing_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The surface scattering entries start here and run until the volume entries. Within the
        /// group, input triads, node-level entries and Option labels are interleaved in key order
        /// rather than grouped by kind.
        /// </summary>
        public static string ScatteringSurface_DensityMap_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_DensityMap_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_DensityMap_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_DensityMap_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_DensityMap_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_DensityMap_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// A node-level Description has no input segment; its key is just the node stem plus the
        /// suffix, the same shape as the ScatteringSurface_Name and ScatteringSurface_Nickname
        /// entries further down.
        /// </summary>
        public static string ScatteringSurface_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// The EdgeSize input name recurs under ScatteringVolume with the same suffixes, but those
        /// are separate entries, so wording changed for one node does not carry over to the other.
        /// </summary>
        public static string ScatteringSurface_EdgeSize_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_EdgeSize_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_EdgeSize_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_EdgeSize_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_EdgeSize_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_EdgeSize_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// EdgeTrimming is read through its own three keys. Nothing here links it to EdgeSize; each
        /// property stands alone and can be read in any order.
        /// </summary>
        public static string ScatteringSurface_EdgeTrimming_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_EdgeTrimming_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_EdgeTrimming_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_EdgeTrimming_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_EdgeTrimming_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_EdgeTrimming_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// GridJitter, GridPattern and GridSpacing share the Grid prefix only by naming. Each is an
        /// independent lookup, and its key has to be spelled exactly as the entry in the resource
        /// table.
        /// </summary>
        public static string ScatteringSurface_GridJitter_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridJitter_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_GridJitter_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridJitter_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_GridJitter_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridJitter_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// GridPattern's selectable values are not part of this triad. Their labels sit under the
        /// Option segment further down, one property per value.
        /// </summary>
        public static string ScatteringSurface_GridPattern_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridPattern_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_GridPattern_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridPattern_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_GridPattern_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridPattern_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every text getter here, this one returns the string straight from the lookup with
        /// no trimming, formatting or fallback text added.
        /// </summary>
        public static string ScatteringSurface_GridSpacing_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridSpacing_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_GridSpacing_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridSpacing_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_GridSpacing_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_GridSpacing_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// MapChannel follows the standard triad. No channel number or default value is stored
        /// here; only the wording of the label and help text is.
        /// </summary>
        public static string ScatteringSurface_MapChannel_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_MapChannel_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_MapChannel_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_MapChannel_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_MapChannel_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_MapChannel_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Mode names the input itself, while its choices Random and UVGrid are labeled by the
        /// Option entries below. The two kinds of key differ by the Option segment.
        /// </summary>
        public static string ScatteringSurface_Mode_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_Mode_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Mode_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_Mode_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Mode_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_Mode_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The surface node's own Name and Nickname come after its Mode input because the entries
        /// follow key order, not a node-first grouping.
        /// </summary>
        public static string ScatteringSurface_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key is distinct from ScatteringSpline_Offset_Description. Reusing one node's
        /// property for another node's input would show the wrong node's wording whenever the two
        /// texts differ.
        /// </summary>
        public static string ScatteringSurface_Offset_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_Offset_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Offset_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_Offset_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Offset_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_Offset_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Option keys take the form node, Option, input, value. Here GridPattern's Grid label is
        /// followed by HexGrid and RunningGrid, and a new pattern label needs one more key with a
        /// matching property.
        /// </summary>
        public static string ScatteringSurface_Option_GridPattern_Grid {
            get {
                return ResourceManager.GetString("ScatteringSurface_Option_GridPattern_Grid", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Option_GridPattern_HexGrid {
            get {
                return ResourceManager.GetString("ScatteringSurface_Option_GridPattern_HexGrid", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Option_GridPattern_RunningGrid {
            get {
                return ResourceManager.GetString("ScatteringSurface_Option_GridPattern_RunningGrid", resourceCulture);
            }
        }
        
        /// <summary>
        /// The property names carry the choice, so callers pick a label by name and never by an
        /// index into a list.
        /// </summary>
        public static string ScatteringSurface_Option_Mode_Random {
            get {
                return ResourceManager.GetString("ScatteringSurface_Option_Mode_Random", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Option_Mode_UVGrid {
            get {
                return ResourceManager.GetString("ScatteringSurface_Option_Mode_UVGrid", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlopeLimitMode appears in this class only through its two option labels, Local and
        /// World, each a single-string lookup.
        /// </summary>
        public static string ScatteringSurface_Option_SlopeLimitMode_Local {
            get {
                return ResourceManager.GetString("ScatteringSurface_Option_SlopeLimitMode_Local", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_Option_SlopeLimitMode_World {
            get {
                return ResourceManager.GetString("ScatteringSurface_Option_SlopeLimitMode_World", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlopeAngles and SlopeLimit follow as two separate inputs with their own triads. These
        /// getters only return text, so no angle range or unit is checked or stored here.
        /// </summary>
        public static string ScatteringSurface_SlopeAngles_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_SlopeAngles_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_SlopeAngles_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_SlopeAngles_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_SlopeAngles_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_SlopeAngles_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The SlopeLimit key differs from the SlopeLimitMode option keys by the Mode segment, so a
        /// text search for one prefix also turns up the other.
        /// </summary>
        public static string ScatteringSurface_SlopeLimit_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_SlopeLimit_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_SlopeLimit_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_SlopeLimit_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_SlopeLimit_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_SlopeLimit_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// UseDensity closes the surface group. ScatteringVolume repeats the same input name under
        /// its own stem, and the two are looked up independently.
        /// </summary>
        public static string ScatteringSurface_UseDensity_Description {
            get {
                return ResourceManager.GetString("ScatteringSurface_UseDensity_Description", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_UseDensity_Name {
            get {
                return ResourceManager.GetString("ScatteringSurface_UseDensity_Name", resourceCulture);
            }
        }
        
        public static string ScatteringSurface_UseDensity_Nickname {
            get {
                return ResourceManager.GetString("ScatteringSurface_UseDensity_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Volume scattering entries begin here with the node-level Description, then EdgeSize,
        /// Name, Nickname and UseDensity, again in key order.
        /// </summary>
        public static string ScatteringVolume_Description {
            get {
                return ResourceManager.GetString("ScatteringVolume_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// This input has the same segment as the surface node's EdgeSize but a different stem, so
        /// the two texts can differ without affecting each other.
        /// </summary>
        public static string ScatteringVolume_EdgeSize_Description {
            get {
                return ResourceManager.GetString("ScatteringVolume_EdgeSize_Description", resourceCulture);
            }
        }
        
        public static string ScatteringVolume_EdgeSize_Name {
            get {
                return ResourceManager.GetString("ScatteringVolume_EdgeSize_Name", resourceCulture);
            }
        }
        
        public static string ScatteringVolume_EdgeSize_Nickname {
            get {
                return ResourceManager.GetString("ScatteringVolume_EdgeSize_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property here, the node Name can be read before any node exists, since it
        /// depends only on the two lookup members.
        /// </summary>
        public static string ScatteringVolume_Name {
            get {
                return ResourceManager.GetString("ScatteringVolume_Name", resourceCulture);
            }
        }
        
        public static string ScatteringVolume_Nickname {
            get {
                return ResourceManager.GetString("ScatteringVolume_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The volume UseDensity triad mirrors the surface one key for key, except for the stem.
        /// </summary>
        public static string ScatteringVolume_UseDensity_Description {
            get {
                return ResourceManager.GetString("ScatteringVolume_UseDensity_Description", resourceCulture);
            }
        }
        
        public static string ScatteringVolume_UseDensity_Name {
            get {
                return ResourceManager.GetString("ScatteringVolume_UseDensity_Name", resourceCulture);
            }
        }
        
        public static string ScatteringVolume_UseDensity_Nickname {
            get {
                return ResourceManager.GetString("ScatteringVolume_UseDensity_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the first image property. It calls GetObject instead of GetString because the
        /// stored item is an object that the getter has to convert to Bitmap itself.
        /// </summary>
        public static System.Drawing.Bitmap Selectbox {
            get {
                // The lookup result is held in obj only for the cast on the next line; the getter
                // keeps nothing after it returns.
                object obj = ResourceManager.GetObject("Selectbox", resourceCulture);
                // The explicit cast passes a null result through as a null Bitmap, but it throws
                // InvalidCastException if the entry holds anything that is not a Bitmap, so the
                // item stored under this key must be an image.
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Images are requested with resourceCulture too, so they follow the same culture setting
        /// as the text properties.
        /// </summary>
        public static System.Drawing.Bitmap Sun_Document {
            get {
                object obj = ResourceManager.GetObject("Sun_Document", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The image key Swarm matches the start of the Swarm text keys, but every lookup uses its
        /// full key, so Swarm and Swarm_Name reach different entries.
        /// </summary>
        public static System.Drawing.Bitmap Swarm {
            get {
                object obj = ResourceManager.GetObject("Swarm", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The swarm node's text begins with its node Description, then Enabled, the node Name and
        /// Nickname, the Swarm input, Tags and UseAsWorker.
        /// </summary>
        public static string Swarm_Description {
            get {
                return ResourceManager.GetString("Swarm_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Enabled strings describe the input but hold no on or off state; the property yields
        /// text only.
        /// </summary>
        public static string Swarm_Enabled_Description {
            get {
                return ResourceManager.GetString("Swarm_Enabled_Description", resourceCulture);
            }
        }
        
        public static string Swarm_Enabled_Name {
            get {
                return ResourceManager.GetString("Swarm_Enabled_Name", resourceCulture);
            }
        }
        
        public static string Swarm_Enabled_Nickname {
            get {
                return ResourceManager.GetString("Swarm_Enabled_Nickname", resourceCulture);
            }
        }
        
        public static string Swarm_Name {
            get {
                return ResourceManager.GetString("Swarm_Name", resourceCulture);
            }
        }
        
        public static string Swarm_Nickname {
            get {
                return ResourceManager.GetString("Swarm_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The doubled stem is the node segment followed by an input of the same name. It is
        /// distinct from Swarm_Name, which labels the node itself.
        /// </summary>
        public static string Swarm_Swarm_Description {
            get {
                return ResourceManager.GetString("Swarm_Swarm_Description", resourceCulture);
            }
        }
        
        public static string Swarm_Swarm_Name {
            get {
                return ResourceManager.GetString("Swarm_Swarm_Name", resourceCulture);
            }
        }
        
        public static string Swarm_Swarm_Nickname {
            get {
                return ResourceManager.GetString("Swarm_Swarm_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Tags help text comes back as one string, so any line breaks or list layout inside it
        /// come from the resource entry.
        /// </summary>
        public static string Swarm_Tags_Description {
            get {
                return ResourceManager.GetString("Swarm_Tags_Description", resourceCulture);
            }
        }
        
        public static string Swarm_Tags_Name {
            get {
                return ResourceManager.GetString("Swarm_Tags_Name", resourceCulture);
            }
        }
        
        public static string Swarm_Tags_Nickname {
            get {
                return ResourceManager.GetString("Swarm_Tags_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// UseAsWorker is the last swarm input; the class then turns to texture images and texture
        /// strings.
        /// </summary>
        public static string Swarm_UseAsWorker_Description {
            get {
                return ResourceManager.GetString("Swarm_UseAsWorker_Description", resourceCulture);
            }
        }
        
        public static string Swarm_UseAsWorker_Name {
            get {
                return ResourceManager.GetString("Swarm_UseAsWorker_Name", resourceCulture);
            }
        }
        
        public static string Swarm_UseAsWorker_Nickname {
            get {
                return ResourceManager.GetString("Swarm_UseAsWorker_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Tex_ images are fetched with the same GetObject-and-cast steps as the earlier icons,
        /// each under its own key.
        /// </summary>
        public static System.Drawing.Bitmap Tex_Bitmap {
            get {
                // Each read calls GetObject afresh, so a caller that uses the image often can keep
                // the returned reference instead of reading the property every time.
                object obj = ResourceManager.GetObject("Tex_Bitmap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Tex_CombineColor {
            get {
                object obj = ResourceManager.GetObject("Tex_CombineColor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Tex_Generic {
            get {
                object obj = ResourceManager.GetObject("Tex_Generic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Tex_Ramp {
            get {
                object obj = ResourceManager.GetObject("Tex_Ramp", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Tex_Sky {
            get {
                object obj = ResourceManager.GetObject("Tex_Sky", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Tex_Texture and Tex_UVW use the Tex stem followed by an underscore, which keeps them
        /// apart from keys such as TexBitmap_Name; related new entries must copy whichever spelling
        /// they belong with.
        /// </summary>
        public static string Tex_Texture_Description {
            get {
                return ResourceManager.GetString("Tex_Texture_Description", resourceCulture);
            }
        }
        
        public static string Tex_Texture_Name {
            get {
                return ResourceManager.GetString("Tex_Texture_Name", resourceCulture);
            }
        }
        
        public static string Tex_Texture_Nickname {
            get {
                return ResourceManager.GetString("Tex_Texture_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The UVW triad carries no node name in its key, so several nodes can share these strings
        /// through the one property.
        /// </summary>
        public static string Tex_UVW_Description {
            get {
                return ResourceManager.GetString("Tex_UVW_Description", resourceCulture);
            }
        }
        
        public static string Tex_UVW_Name {
            get {
                return ResourceManager.GetString("Tex_UVW_Name", resourceCulture);
            }
        }
        
        public static string Tex_UVW_Nickname {
            get {
                return ResourceManager.GetString("Tex_UVW_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The bitmap texture entries begin with the node Description, then FilePath, Mode, Name,
        /// Nickname, the Mode and TransferFunction option labels, and the TransferFunction triad.
        /// </summary>
        public static string TexBitmap_Description {
            get {
                return ResourceManager.GetString("TexBitmap_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// FilePath returns only label and help text; the getter holds no path and does no file
        /// access.
        /// </summary>
        public static string TexBitmap_FilePath_Description {
            get {
                return ResourceManager.GetString("TexBitmap_FilePath_Description", resourceCulture);
            }
        }
        
        public static string TexBitmap_FilePath_Name {
            get {
                return ResourceManager.GetString("TexBitmap_FilePath_Name", resourceCulture);
            }
        }
        
        public static string TexBitmap_FilePath_Nickname {
            get {
                return ResourceManager.GetString("TexBitmap_FilePath_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The bitmap Mode input's choices are labeled by the File and VertexColor option entries
        /// below.
        /// </summary>
        public static string TexBitmap_Mode_Description {
            get {
                return ResourceManager.GetString("TexBitmap_Mode_Description", resourceCulture);
            }
        }
        
        public static string TexBitmap_Mode_Name {
            get {
                return ResourceManager.GetString("TexBitmap_Mode_Name", resourceCulture);
            }
        }
        
        public static string TexBitmap_Mode_Nickname {
            get {
                return ResourceManager.GetString("TexBitmap_Mode_Nickname", resourceCulture);
            }
        }
        
        public static string TexBitmap_Name {
            get {
                return ResourceManager.GetString("TexBitmap_Name", resourceCulture);
            }
        }
        
        public static string TexBitmap_Nickname {
            get {
                return ResourceManager.GetString("TexBitmap_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// As with every Option property, the label is text only; mapping a label to a setting is
        /// not done in this class.
        /// </summary>
        public static string TexBitmap_Option_Mode_File {
            get {
                return ResourceManager.GetString("TexBitmap_Option_Mode_File", resourceCulture);
            }
        }
        
        public static string TexBitmap_Option_Mode_VertexColor {
            get {
                return ResourceManager.GetString("TexBitmap_Option_Mode_VertexColor", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TransferFunction choice labels None and sRGB come before the TransferFunction triad
        /// because Option sorts ahead of TransferFunction in key order.
        /// </summary>
        public static string TexBitmap_Option_TransferFunction_None {
            get {
                return ResourceManager.GetString("TexBitmap_Option_TransferFunction_None", resourceCulture);
            }
        }
        
        public static string TexBitmap_Option_TransferFunction_sRGB {
            get {
                return ResourceManager.GetString("TexBitmap_Option_TransferFunction_sRGB", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TransferFunction triad closes the bitmap texture set.
        /// </summary>
        public static string TexBitmap_TransferFunction_Description {
            get {
                return ResourceManager.GetString("TexBitmap_TransferFunction_Description", resourceCulture);
            }
        }
        
        public static string TexBitmap_TransferFunction_Name {
            get {
                return ResourceManager.GetString("TexBitmap_TransferFunction_Name", resourceCulture);
            }
        }
        
        public static string TexBitmap_TransferFunction_Nickname {
            get {
                return ResourceManager.GetString("TexBitmap_TransferFunction_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The combine-color entries cover Color, the node Description, Name and Nickname, then
        /// ResInvert, ResMult, TexMult and Texture, each input with the usual three strings.
        /// </summary>
        public static string TexCombineColor_Color_Description {
            get {
                return ResourceManager.GetString("TexCombineColor_Color_Description", resourceCulture);
            }
        }
        
        public static string TexCombineColor_Color_Name {
            get {
                return ResourceManager.GetString("TexCombineColor_Color_Name", resourceCulture);
            }
        }
        
        public static string TexCombineColor_Color_Nickname {
            get {
                return ResourceManager.GetString("TexCombineColor_Color_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The node-level Description uses the stem plus the suffix with no input segment.
        /// </summary>
        public static string TexCombineColor_Description {
            get {
                return ResourceManager.GetString("TexCombineColor_Description", resourceCulture);
            }
        }
        
        public static string TexCombineColor_Name {
            get {
                return ResourceManager.GetString("TexCombineColor_Name", resourceCulture);
            }
        }
        
        public static string TexCombineColor_Nickname {
            get {
                return ResourceManager.GetString("TexCombineColor_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// ResInvert, ResMult and TexMult are separate triads; each property performs its own
        /// lookup and none reads another's result.
        /// </summary>
        public static string TexCombineColor_ResInvert_Description {
            get {
                return ResourceManager.GetString("TexCombineColor_ResInvert_Description", resourceCulture);
            }
        }
        
        public static string TexCombineColor_ResInvert_Name {
            get {
                return ResourceManager.GetString("TexCombineColor_ResInvert_Name", resourceCulture);
            }
        }
        
        public static string TexCombineColor_ResInvert_Nickname {
            get {
                return ResourceManager.GetString("TexCombineColor_ResInvert_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// ResMult yields help text only, so the property holds no numeric factor or default.
        /// </summary>
        public static string TexCombineColor_ResMult_Description {
            get {
                return ResourceManager.GetString("TexCombineColor_ResMult_Description", resourceCulture);
            }
        }
        
        public static string TexCombineColor_ResMult_Name {
            get {
                return ResourceManager.GetString("TexCombineColor_ResMult_Name", resourceCulture);
            }
        }
        
        public static string TexCombineColor_ResMult_Nickname {
            get {
                return ResourceManager.GetString("TexCombineColor_ResMult_Nickname", resourceCulture);
            }
        }
        
        public static string TexCombineColor_TexMult_Description {
            get {
                return ResourceManager.GetString("TexCombineColor_TexMult_Description", resourceCulture);
            }
        }
        
        public static string TexCombineColor_TexMult_Name {
            get {
                return ResourceManager.GetString("TexCombineColor_TexMult_Name", resourceCulture);
            }
        }
        
        public static string TexCombineColor_TexMult_Nickname {
            get {
                return ResourceManager.GetString("TexCombineColor_TexMult_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key differs from Tex_Texture_Description, so the combine node's Texture help text
        /// and the shared Tex_Texture text are separate entries.
        /// </summary>
        public static string TexCombineColor_Texture_Description {
            get {
                return ResourceManager.GetString("TexCombineColor_Texture_Description", resourceCulture);
            }
        }
        
        public static string TexCombineColor_Texture_Name {
            get {
                return ResourceManager.GetString("TexCombineColor_Texture_Name", resourceCulture);
            }
        }
        
        public static string TexCombineColor_Texture_Nickname {
            get {
                return ResourceManager.GetString("TexCombineColor_Texture_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ramp entries cover Colors, the node Description, Interpolation, Name, Nickname, the
        /// Interpolation and Type option labels, Positions and Type.
        /// </summary>
        public static string TexRamp_Colors_Description {
            get {
                return ResourceManager.GetString("TexRamp_Colors_Description", resourceCulture);
            }
        }
        
        public static string TexRamp_Colors_Name {
            get {
                return ResourceManager.GetString("TexRamp_Colors_Name", resourceCulture);
            }
        }
        
        public static string TexRamp_Colors_Nickname {
            get {
                return ResourceManager.GetString("TexRamp_Colors_Nickname", resourceCulture);
            }
        }
        
        public static string TexRamp_Description {
            get {
                return ResourceManager.GetString("TexRamp_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Interpolation triad labels the input; its seven choices follow as Option entries
        /// after the node Name and Nickname.
        /// </summary>
        public static string TexRamp_Interpolation_Description {
            get {
                return ResourceManager.GetString("TexRamp_Interpolation_Description", resourceCulture);
            }
        }
        
        public static string TexRamp_Interpolation_Name {
            get {
                return ResourceManager.GetString("TexRamp_Interpolation_Name", resourceCulture);
            }
        }
        
        public static string TexRamp_Interpolation_Nickname {
            get {
                return ResourceManager.GetString("TexRamp_Interpolation_Nickname", resourceCulture);
            }
        }
        
        public static string TexRamp_Name {
            get {
                return ResourceManager.GetString("TexRamp_Name", resourceCulture);
            }
        }
        
        public static string TexRamp_Nickname {
            get {
                return ResourceManager.GetString("TexRamp_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Interpolation option labels run from Bump to Spike, one property per choice, each
        /// returning its label through the same lookup.
        /// </summary>
        public static string TexRamp_Option_Interpolation_Bump {
            get {
                return ResourceManager.GetString("TexRamp_Option_Interpolation_Bump", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Interpolation_ExpDown {
            get {
                return ResourceManager.GetString("TexRamp_Option_Interpolation_ExpDown", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Interpolation_ExpUp {
            get {
                return ResourceManager.GetString("TexRamp_Option_Interpolation_ExpUp", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Interpolation_Linear {
            get {
                return ResourceManager.GetString("TexRamp_Option_Interpolation_Linear", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Interpolation_None {
            get {
                return ResourceManager.GetString("TexRamp_Option_Interpolation_None", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Interpolation_Smooth {
            get {
                return ResourceManager.GetString("TexRamp_Option_Interpolation_Smooth", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Interpolation_Spike {
            get {
                return ResourceManager.GetString("TexRamp_Option_Interpolation_Spike", resourceCulture);
            }
        }
        
        /// <summary>
        /// Type option labels begin here. An identifier may not start with a digit, but 4Corner
        /// follows an underscore inside the name, so it is valid as written and matches its key.
        /// </summary>
        public static string TexRamp_Option_Type_4Corner {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_4Corner", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_Box {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_Box", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_Circular {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_Circular", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_Diagonal {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_Diagonal", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_Radial {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_Radial", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_Tartan {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_Tartan", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_U {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_U", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_UV {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_UV", resourceCulture);
            }
        }
        
        public static string TexRamp_Option_Type_V {
            get {
                return ResourceManager.GetString("TexRamp_Option_Type_V", resourceCulture);
            }
        }
        
        /// <summary>
        /// Positions and Colors are related by name only. These getters return text and do not
        /// compare counts or values of the two inputs.
        /// </summary>
        public static string TexRamp_Positions_Description {
            get {
                return ResourceManager.GetString("TexRamp_Positions_Description", resourceCulture);
            }
        }
        
        public static string TexRamp_Positions_Name {
            get {
                return ResourceManager.GetString("TexRamp_Positions_Name", resourceCulture);
            }
        }
        
        public static string TexRamp_Positions_Nickname {
            get {
                return ResourceManager.GetString("TexRamp_Positions_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Type triad labels the ramp's type input, whose choices are the Type option labels
        /// listed above it.
        /// </summary>
        public static string TexRamp_Type_Description {
            get {
                return ResourceManager.GetString("TexRamp_Type_Description", resourceCulture);
            }
        }
        
        public static string TexRamp_Type_Name {
            get {
                return ResourceManager.GetString("TexRamp_Type_Name", resourceCulture);
            }
        }
        
        public static string TexRamp_Type_Nickname {
            get {
                return ResourceManager.GetString("TexRamp_Type_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The sky texture entries are the node Description, Name, Nickname and the SunLight triad.
        /// </summary>
        public static string TexSky_Description {
            get {
                return ResourceManager.GetString("TexSky_Description", resourceCulture);
            }
        }
        
        public static string TexSky_Name {
            get {
                return ResourceManager.GetString("TexSky_Name", resourceCulture);
            }
        }
        
        public static string TexSky_Nickname {
            get {
                return ResourceManager.GetString("TexSky_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// SunLight yields the label and help text for that input and nothing else.
        /// </summary>
        public static string TexSky_SunLight_Description {
            get {
                return ResourceManager.GetString("TexSky_SunLight_Description", resourceCulture);
            }
        }
        
        public static string TexSky_SunLight_Name {
            get {
                return ResourceManager.GetString("TexSky_SunLight_Name", resourceCulture);
            }
        }
        
        public static string TexSky_SunLight_Nickname {
            get {
                return ResourceManager.GetString("TexSky_SunLight_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Timeline icon is the last image property and follows the same cast rule: a
        /// non-Bitmap entry under this key throws.
        /// </summary>
        public static System.Drawing.Bitmap Timeline {
            get {
                object obj = ResourceManager.GetObject("Timeline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Timeline strings cover Animation, Current, the node Description, End, the Error
        /// messages, Fraction, Frames, the Menu labels, Name, Nickname and Start.
        /// </summary>
        public static string Timeline_Animation_Description {
            get {
                return ResourceManager.GetString("Timeline_Animation_Description", resourceCulture);
            }
        }
        
        public static string Timeline_Animation_Name {
            get {
                return ResourceManager.GetString("Timeline_Animation_Name", resourceCulture);
            }
        }
        
        public static string Timeline_Animation_Nickname {
            get {
                return ResourceManager.GetString("Timeline_Animation_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Current triad follows the standard input layout.
        /// </summary>
        public static string Timeline_Current_Description {
            get {
                return ResourceManager.GetString("Timeline_Current_Description", resourceCulture);
            }
        }
        
        public static string Timeline_Current_Name {
            get {
                return ResourceManager.GetString("Timeline_Current_Name", resourceCulture);
            }
        }
        
        public static string Timeline_Current_Nickname {
            get {
                return ResourceManager.GetString("Timeline_Current_Nickname", resourceCulture);
            }
        }
        
        public static string Timeline_Description {
            get {
                return ResourceManager.GetString("Timeline_Description", resourceCulture);
            }
        }
        
        public static string Timeline_End_Description {
            get {
                return ResourceManager.GetString("Timeline_End_Description", resourceCulture);
            }
        }
        
        public static string Timeline_End_Name {
            get {
                return ResourceManager.GetString("Timeline_End_Name", resourceCulture);
            }
        }
        
        public static string Timeline_End_Nickname {
            get {
                return ResourceManager.GetString("Timeline_End_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// Error texts are fetched when read, so a message follows the culture active at that
        /// moment. Four more error keys follow: OvershootStart, UndershootEnd, UndershootFrames and
        /// UndeshootStart.
        /// </summary>
        public static string Timeline_Error_OvershootEnd {
            get {
                return ResourceManager.GetString("Timeline_Error_OvershootEnd", resourceCulture);
            }
        }
        
        public static string Timeline_Error_OvershootStart {
            get {
                return ResourceManager.GetString("Timeline_Error_OvershootStart", resourceCulture);
            }
        }
        
        public static string Timeline_Error_UndershootEnd {
            get {
                return ResourceManager.GetString("Timeline_Error_UndershootEnd", resourceCulture);
            }
        }
        
        public static string Timeline_Error_UndershootFrames {
            get {
                return ResourceManager.GetString("Timeline_Error_UndershootFrames", resourceCulture);
            }
        }
        
        public static string Timeline_Error_UndeshootStart {
            get {
                return ResourceManager.GetString("Timeline_Error_UndeshootStart", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Fraction triad follows the same three-suffix pattern as the other timeline inputs.
        /// </summary>
        public static string Timeline_Fraction_Description {
            get {
                return ResourceManager.GetString("Timeline_Fraction_Description", resourceCulture);
            }
        }
        
        public static string Timeline_Fraction_Name {
            get {
                return ResourceManager.GetString("Timeline_Fraction_Name", resourceCulture);
            }
        }
        
        public static string Timeline_Fraction_Nickname {
            get {
                return ResourceManager.GetString("Timeline_Fraction_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Frames triad and the UndershootFrames error text are related by name only; nothing
        /// here ties one to the other.
        /// </summary>
        public static string Timeline_Frames_Description {
            get {
                return ResourceManager.GetString("Timeline_Frames_Description", resourceCulture);
            }
        }
        
        public static string Timeline_Frames_Name {
            get {
                return ResourceManager.GetString("Timeline_Frames_Name", resourceCulture);
            }
        }
        
        public static string Timeline_Frames_Nickname {
            get {
                return ResourceManager.GetString("Timeline_Frames_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Menu keys yield labels for the CurrentFrame, Play and PlayRange items; these
        /// properties carry text only and trigger no action.
        /// </summary>
        public static string Timeline_Menu_CurrentFrame {
            get {
                return ResourceManager.GetString("Timeline_Menu_CurrentFrame", resourceCulture);
            }
        }
        
        public static string Timeline_Menu_Play {
            get {
                return ResourceManager.GetString("Timeline_Menu_Play", resourceCulture);
            }
        }
        
        public static string Timeline_Menu_PlayRange {
            get {
                return ResourceManager.GetString("Timeline_Menu_PlayRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// The timeline node's own Name and Nickname sit between the Menu labels and the Start
        /// triad, following key order.
        /// </summary>
        public static string Timeline_Name {
            get {
                return ResourceManager.GetString("Timeline_Name", resourceCulture);
            }
        }
        
        public static string Timeline_Nickname {
            get {
                return ResourceManager.GetString("Timeline_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Start triad is the last input set in the class.
        /// </summary>
        public static string Timeline_Start_Description {
            get {
                return ResourceManager.GetString("Timeline_Start_Description", resourceCulture);
            }
        }
        
        public static string Timeline_Start_Name {
            get {
                return ResourceManager.GetString("Timeline_Start_Name", resourceCulture);
            }
        }
        
        /// <summary>
        /// A new entry needs both a resource key and a property of this same shape whose name
        /// matches that key.
        /// </summary>
        public static string Timeline_Start_Nickname {
            get {
                return ResourceManager.GetString("Timeline_Start_Nickname", resourceCulture);
            }
        }
    }
}
