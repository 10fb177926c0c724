/*
 * Translates the renderer component's inputs into render-engine settings and scene plugins.
 * AddToRenderer does the full build: it picks the render mode, writes a fixed set of settings
 * plugins, applies quality and interactivity presets, then lets the camera, lights, geometry,
 * environment and render elements add their own plugins. UpdateRenderer later re-sends only the
 * inputs that IsParamChanged reports. SetRenderSizes is shared by both paths and reads the
 * camera's stereo mode to size the output. The toon, transfer-function and normal-map passes run
 * last in both paths, so they see every plugin the children created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Grasshopper.Kernel.Types;

using VRay;
using VRay.Plugins;

using VRayAEC;
using Plugin = VRay.Plugins.Plugin;

namespace VRayForGrasshopper {
	public class VRayRendererGoo : VRayGoo {
		/// <summary>
		/// Selects CPU (0), CUDA (1) or RTX (2) in both engine switches; any other value leaves
		/// RenderMode and EngineType unchanged.
		/// </summary>
		public int engine;
		/// <summary>
		/// A value of 1 selects the bucket image sampler; every other value selects progressive.
		/// </summary>
		public int sampler;
		/// <summary>
		/// Cast directly to QualityPreset in AddToRenderer, so it must be a valid member of that
		/// enum.
		/// </summary>
		public int quality;
		public string outputImage;
		/// <summary>
		/// Read as width at index 0 and height at index 1, so it needs at least two entries before
		/// any size is set.
		/// </summary>
		public List<int> outputResolution;

		public VRayCameraGoo camera;
		public List<VRayLightGoo> lights;
		public List<VRayGeometryGoo> geometry;
		public VRayEnvironmentGoo environment;
		public VRayTimelineGoo timeline;
		public List<VRayREGoo> renderElements;
		public VRaySwarmGoo swarm;

		/// <summary>
		/// Copied to the image sampler's ProgressiveEffectsUpdate, both on first add and when only
		/// this input changes.
		/// </summary>
		public int updateFrequency;

		public bool interactive;

		/// <summary>
		/// All four stay at -1 until SetAnimationRange gets a valid start and end; -1 means a
		/// single still frame is rendered.
		/// </summary>
		private int animStart;
		private int animEnd;
		private int animRangeStart;
		private int animRangeEnd;

		public VRayRendererGoo(VRayComponent component, int iteration = 0) : base(component, iteration) {
			engine = 0;
			sampler = 0;
			quality = 2;
			outputImage = "";
			outputResolution = new List<int>();

			camera = null;
			lights = new List<VRayLightGoo>();
			geometry = new List<VRayGeometryGoo>();
			environment = null;
			timeline = null;
			renderElements = new List<VRayREGoo>();
			swarm = null;

			updateFrequency = 100;

			interactive = false;

			animStart = -1;
			animEnd = -1;
			animRangeStart = -1;
			animRangeEnd = -1;
		}

		/// <summary>
		/// An invalid span (negative start, or start past end) resets all four values to -1.
		/// Otherwise the subrange is clamped: its start is raised to start, its end is lowered to
		/// end, and its end is kept at least its start. For example, start 0 and end 10 with the
		/// default range arguments become rangeStart 0 and rangeEnd 0, so a single frame. With
		/// rangeStart 5 and rangeEnd 20, the result is 5..10.
		/// </summary>
		public void SetAnimationRange(int start = -1, int end = -1, int rangeStart = -1, int rangeEnd = -1) {
			if (start < 0 || start > end) {
				end = 
				start = -1;
				rangeStart = 
				rangeEnd = -1;
			} else {
				if (rangeStart < start) {
					rangeStart = start;
				}

				if (rangeEnd > end) {
					rangeEnd = end;
				}

				if (rangeEnd < rangeStart) {
					rangeEnd = rangeStart;
				}
			}

			animStart = start;
			animEnd = end;
			animRangeStart = rangeStart;
			animRangeEnd = rangeEnd;
		}

		/// <summary>
		/// True whenever a timeline is connected, even if SetAnimationRange never stored valid
		/// frames.
		/// </summary>
		public bool AnimOn => timeline != null;
		/// <summary>
		/// Both properties are false when the owner is not a VRayRendererComponent.
		/// </summary>
		public bool IsRTActive => Owner is VRayRendererComponent component && component.IsRTActive;
		public bool IsBuiltInCamera => Owner is VRayRendererComponent component && component.IsBuiltInCamera;

		/// <summary>
		/// Compares the two lists by owner GUIDs in order, so reordering the same elements counts
		/// as a change. A null list always counts as unmodified.
		/// </summary>
		public bool ModifiedRenderElements(IEnumerable<VRayREGoo> other) {
			if (other != null) {
				return !renderElements.Select(re => re.OwnerGuid).SequenceEqual(other.Select(re => re.OwnerGuid));
			}

			return false;
		}

		/// <summary>
		/// Requires camera and environment to be set, because both are used without null checks.
		/// Settings are written before any scene content is added.
		/// </summary>
		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register) {
			if (!BeginAddToRenderer(renderer, register)) {
				return;
			}

			bool interactive = this.interactive;
			bool useBucketSampler = sampler == 1;
			RendererOptions rendererOptions = renderer.Options;
			// Keeps the options' frame-buffer flag matching the frame buffer's visibility at the
			// moment of the call.
			rendererOptions.IsFrameBufferShown = renderer.Vfb.Shown;

			switch (engine) {
				case 0:
					renderer.RenderMode = interactive ? RenderMode.RT_CPU : RenderMode.PROD_CPU;
					break;
				case 1:
					renderer.RenderMode = interactive ? RenderMode.RT_GPU_CUDA : RenderMode.PROD_GPU_CUDA;
					break;
				case 2:
					renderer.RenderMode = interactive ? RenderMode.RT_GPU_OPTIX : RenderMode.PROD_GPU_OPTIX;
					break;
			}

			// Turns UseAnimatedValues off while the settings plugins and presets below are
			// written. The previous value is put back by Restore after the presets, before scene
			// content is added.
			var useAnimatedValuesOrigVal = VRayGlobal.ScopedValue<bool>(renderer.UseAnimatedValues, false,
				orgVal => { renderer.UseAnimatedValues = orgVal; });

			// With AutoCommit off, the many parameter changes below are not committed one at a
			// time.
			renderer.AutoCommit = false;
			renderer.KeepInteractiveRunning = interactive;

			var ire = renderer.GetOrCreatePlugin<InfoRenderEngine>("/InfoRenderEngine");
			switch (engine) {
				case 0:
					ire.EngineType = "cpu";
					break;
				case 1:
					ire.EngineType = "cuda";
					break;
				case 2:
					ire.EngineType = "rtx";
					break;
			}
			// Copies the shared engine info into this renderer's InfoRenderEngine plugin, so it
			// carries the same version and host data.
			ire.Version = VRayGlobal.infoRenderEngine.Version;
			ire.Build = VRayGlobal.infoRenderEngine.Build;
			ire.BuildDate = VRayGlobal.infoRenderEngine.BuildDate;
			ire.Host = VRayGlobal.infoRenderEngine.Host;
			ire.HostVersion = VRayGlobal.infoRenderEngine.HostVersion.ToString();

			SettingsUnitsInfo settingsUnitsInfo = renderer.GetInstanceOrCreate<SettingsUnitsInfo>("settingsUnitsInfo");
			settingsUnitsInfo.MetersScale = 0.01f;
			settingsUnitsInfo.PhotometricScale = 0.00209439f;
			settingsUnitsInfo.SecondsScale = 0.0333333f;
			settingsUnitsInfo.FramesScale = 30f;
			settingsUnitsInfo.RgbColorSpace = (int) VRayColorMode.sRGB;

			SettingsRTEngine settingsRTEngine = FetchPlugin<SettingsRTEngine>(renderer, register);
			// Interactive rendering is chosen through RenderMode above; this flag is written as 0
			// either way.
			settingsRTEngine.Interactive = 0;
			settingsRTEngine.TraceDepth = 5;
			settingsRTEngine.ProgressiveSamplesPerPixel = false;
			settingsRTEngine.Undersampling = 0;
			settingsRTEngine.CpuBundleSize = 10;
			settingsRTEngine.CpuSamplesPerPixel = 1;
			settingsRTEngine.GpuBundleSize = 192;
			settingsRTEngine.GpuSamplesPerPixel = 16;
			settingsRTEngine.OpenclResizeTextures = 0;
			settingsRTEngine.OpenclTextureFormat = 2;
			settingsRTEngine.MaxDrawInterval = 150;
			settingsRTEngine.MinDrawInterval = 50;
			settingsRTEngine.MaxRenderTime = 0.0f;
			settingsRTEngine.GiDepth = 5;
			settingsRTEngine.LowGpuThreadPriority = false;
			settingsRTEngine.EnableBucketSampler = 1;

			SettingsOutput settingsOutput = FetchPlugin<SettingsOutput>(renderer, register);
			settingsOutput.FramesPerSecond = 1.0f;
			settingsOutput.FrameStart = 0;

			// Numbered output files and a frame list are used only for non-interactive renders
			// with a valid stored span. Everything else renders frame 0 as a single image.
			if (!interactive && animStart >= 0 && animEnd >= animStart) {
				settingsOutput.ImgFileNeedFrameNumber = true;
				// Padding is at least 4 digits. For example, animEnd 250 gives ceil(2.40 + 1) = 4,
				// and animEnd 12345 gives ceil(5.09) = 6.
				settingsOutput.AnimFramePadding = Math.Max(4, (int) Math.Ceiling(Math.Log10((double) animEnd) + 1));
				settingsOutput.AnimStart = animStart;
				settingsOutput.AnimEnd = animEnd;
				object range = new int[] { animStart, animEnd };
				// A subrange inside the span replaces the full span. A subrange that starts and
				// ends on the same frame is passed as a single int instead of a two-element array.
				if (animRangeStart >= animStart && animRangeEnd <= animEnd) {
					range = new int[] { animRangeStart, animRangeEnd };
					if (animRangeStart == animRangeEnd) {
						range = animRangeStart;
					}
				}
				settingsOutput.Frames = new object[] { range };
			} else {
				renderer.Frame = 0;
				settingsOutput.AnimFramePadding = 0;
				settingsOutput.ImgFileNeedFrameNumber = false;
				settingsOutput.AnimStart = 0;
				settingsOutput.AnimEnd = 0;
				settingsOutput.Frames = new object[0];
			}

			// Output size is set before the file path, and it depends on the camera's stereo mode.
			SetRenderSizes(settingsOutput);
			var outputImg = outputImage;
			{
				// When the output path is empty, ImgFile and ImgDir are left as they were.
				if (!string.IsNullOrEmpty(outputImg)) {
					var outputPath = Path.GetDirectoryName(outputImg);
					// A trailing separator is added because ImgDir is written as a directory and
					// ImgFile holds only the file name.
					if (!outputPath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
						outputPath += Path.DirectorySeparatorChar;
					}
					// A missing directory produces a remark instead of an error, and both fields
					// are cleared.
					if (Directory.Exists(outputPath)) {
						settingsOutput.ImgFile = Path.GetFileName(outputImg);
						settingsOutput.ImgDir = outputPath;
					} else {
						Owner.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Remark,
							string.Format(Resource.Renderer_Remark_NoDir, outputPath));
						settingsOutput.ImgFile = "";
						settingsOutput.ImgDir = "";
					}
				}
			}

			SettingsDMCSampler srcDMCSampler = FetchPlugin<SettingsDMCSampler>(renderer, register);
			srcDMCSampler.UseLocalSubdivs = false;

			SettingsDMCGI srcSettingsDMCGI = FetchPlugin<SettingsDMCGI>(renderer, register);
			srcSettingsDMCGI.Depth = 5;

			SettingsImageSampler settingsImageSampler = FetchPlugin<SettingsImageSampler>(renderer, register);
			settingsImageSampler.SettingsImageSamplerType = (int) (useBucketSampler ? SettingsImageSamplerType.Bucket : SettingsImageSamplerType.Progressive);
			settingsImageSampler.ProgressiveMaxTime = 0;
			settingsImageSampler.ProgressiveEffectsUpdate = updateFrequency;

			SettingsOptions settingsOptions = FetchPlugin<SettingsOptions>(renderer, register);
			settingsOptions.RayMaxIntensityOn = true;
			settingsOptions.RayMaxIntensity = 20;
			settingsOptions.ProbabilisticLightsOn = 2;
			settingsOptions.NumProbabilisticLights = 8;
			settingsOptions.MiscLowThreadPriority = 2;

			settingsOptions.MiscTransferAssets = true;
			settingsOptions.DrAssetsCacheLimitType = (int) SettingsOptionsRTDrCacheLimitType.Size;
			settingsOptions.DrAssetsCacheLimitValue = 100;
			settingsOptions.DrOverwriteLocalCacheSettings = true;

			FilterLanczos filterLanczos = FetchPlugin<FilterLanczos>(renderer, register);
			filterLanczos.Size = 2;

			SettingsRegionsGenerator srcSettingsRegionsGenerator = FetchPlugin<SettingsRegionsGenerator>(renderer, register);
			srcSettingsRegionsGenerator.Xc = 32;
			srcSettingsRegionsGenerator.Yc = 32;

			SettingsColorMapping settingsColorMapping = FetchPlugin<SettingsColorMapping>(renderer, register);
			settingsColorMapping.SettingsColorMappingType = (int) SettingsColorMappingType.VRay;
			settingsColorMapping.Gamma = 2.2f;
			settingsColorMapping.AdaptationOnly = 2;

			SettingsGI settingsGI = FetchPlugin<SettingsGI>(renderer, register);
			settingsGI.On = true;
			settingsGI.PrimaryEngine = (int) SettingsGIType.IrradianceMap;
			settingsGI.SecondaryEngine = (int) SettingsGIType.DMCMC;

			SettingsIrradianceMap settingsIrradianceMap = FetchPlugin<SettingsIrradianceMap>(renderer, register);
			settingsIrradianceMap.ShowDirectLight = true;
			settingsIrradianceMap.Multipass = false;

			SettingsLightCache settingsLightCache = FetchPlugin<SettingsLightCache>(renderer, register);
			settingsLightCache.Prefilter = true;
			settingsLightCache.PrefilterSamples = 20;
			settingsLightCache.NumPasses = 0;
			settingsLightCache.UseForGlossyRays = true;
			settingsLightCache.Premultiplied = true;
			settingsLightCache.RetraceEnabled = true;
			settingsLightCache.RetraceLeakPrevention = 0.8f;

			SettingsRaycaster settingsRaycaster = FetchPlugin<SettingsRaycaster>(renderer, register);
			settingsRaycaster.EmbreeUse = true;
			settingsRaycaster.EmbreeUseMB = true;
			settingsRaycaster.EmbreeHair = true;

			FetchPlugin<SettingsRTEngine>(renderer, register);

			// Presets run after the manual settings above, so any value they also set overrides
			// the manual one. Passing engine > 0 tells the preset the engine is GPU-based.
			Scene.ApplyQualityPreset(renderer, (QualityPreset) quality, engine > 0);
			if (interactive) {
				Scene.ApplyInteractivityPreset(renderer, InteractivityLevel.High);
			}

			useAnimatedValuesOrigVal.Restore();

			SettingsVFB settingsVFB = renderer.GetOrCreatePlugin<SettingsVFB>("settingsVFB");
			settingsVFB.EnableVfb2 = true;

			// Scene content is added only after all global settings are in place, in this order:
			// camera, lights, geometry, environment, render elements.
			camera.AddToRenderer(renderer, register);

			foreach (var light in lights) {
				light.AddToRenderer(renderer, register);
			}

			foreach (var geom in geometry) {
				geom.AddToRenderer(renderer, register);
			}

			environment.AddToRenderer(renderer, register);

			foreach (var re in renderElements) {
				re.AddToRenderer(renderer, register);
			}

			// These three passes run after every child has added its plugins, because they work on
			// the finished plugin set.
			SetMaterialToon(renderer);
			SetAutoTransferFunction(renderer);
			WrapInTexNormalMap(renderer);

			// Distributed rendering uses EnableDRClient when Globals.IsDR2() is true, and
			// SetDREnabled otherwise. A swarm is started only when it is enabled and the owner is
			// a VRayRendererComponent.
			if (swarm != null) {
				if (Globals.IsDR2()) {
					renderer.EnableDRClient(new EnableDRClientParams { LocalRendering = swarm.useAsWorker });
				} else {
					renderer.SetDREnabled(true);
				}
				if (swarm.enable) {
					VRayRendererComponent component = Owner as VRayRendererComponent;
					if (component != null) {
						component.StartSwarm(engine, swarm.useAsWorker, swarm.tags);
					}
				}
			}

			EndAddToRenderer(renderer, register);
		}

		/// <summary>
		/// Sends only the inputs that changed since the last evaluation; the engine, sampler and
		/// quality settings written by AddToRenderer are not re-sent here.
		/// </summary>
		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register) {
			if (!BeginUpdateRenderer(renderer, register)) {
				return;
			}

			// A camera change can change the stereo mode, which changes the image size, so sizes
			// are recomputed for either input.
			if (IsParamChanged(VRayRendererComponent.Inputs.OutputRes, VRayRendererComponent.Inputs.Camera)) {
				SettingsOutput settingsOutput = renderer.GetInstanceOf<SettingsOutput>();
				SetRenderSizes(settingsOutput);
			}

			if (IsParamChanged(VRayRendererComponent.Inputs.Camera)) {
				camera.UpdateRenderer(renderer, register);
			}

			if (IsParamChanged(VRayRendererComponent.Inputs.Lights)) {
				foreach (var light in lights) {
					light.UpdateRenderer(renderer, register);
				}
			}

			if (IsParamChanged(VRayRendererComponent.Inputs.Geometries)) {
				foreach (var geom in geometry) {
					geom.UpdateRenderer(renderer, register);
				}
			}

			if (IsParamChanged(VRayRendererComponent.Inputs.Environment)) {
				environment.UpdateRenderer(renderer, register);
			}

			if (IsParamChanged(VRayRendererComponent.Inputs.RenderElements)) {
				foreach (var re in renderElements) {
					re.UpdateRenderer(renderer, register);
				}
			}

			if (IsParamChanged(VRayRendererComponent.Inputs.UpdateFrequency)) {
				var imgSampler = renderer.GetInstanceOf<SettingsImageSampler>();
				imgSampler.ProgressiveEffectsUpdate = updateFrequency;
			}

			// These run on every update, so toon volumes and wrapped normal maps follow changes
			// made by the children.
			SetMaterialToon(renderer);
			SetAutoTransferFunction(renderer);
			WrapInTexNormalMap(renderer);

			EndUpdateRenderer(renderer, register);
		}

		/// <summary>
		/// Only static geometry has proxies to refresh; other geometry types are skipped.
		/// </summary>
		public void UpdateProxies(VRayRenderer renderer, PluginRegister register) {
			foreach (var geom in geometry) {
				if (geom is VRayStaticGeometryGoo staticGeom) {
					staticGeom.UpdateProxy(renderer, register);
				}
			}
		}

		/// <summary>
		/// First works out the stereo mode already applied, using the integer ratio of image size
		/// to bitmap size. For example, ImgWidth 3840 with BmpWidth 1920 gives 2, so LeftRight.
		/// Nothing is written when that mode and the bitmap size already match. When stereo is off,
		/// the size goes through SetImageSize. For stereo, the bitmap keeps the requested size and
		/// the image doubles along one axis. For example, 1920x1080 in LeftRight becomes a
		/// 3840x1080 image with a 1920x1080 bitmap.
		/// </summary>
		private void SetRenderSizes(SettingsOutput settingsOutput) {
			int width = outputResolution[0];
			int height = outputResolution[1];
			VRayCameraGoo.StereoModes mode = VRayCameraGoo.StereoModes.Off;
			if (settingsOutput.ImgWidth / settingsOutput.BmpWidth == 2) {
				mode = VRayCameraGoo.StereoModes.LeftRight;
			} else if (settingsOutput.ImgHeight / settingsOutput.BmpHeight == 2) {
				mode = VRayCameraGoo.StereoModes.TopBottom;
			}
			if (mode == camera.stereoMode && width == settingsOutput.BmpWidth && height == settingsOutput.BmpHeight) {
				// Nothing to update anyway.
				return;
			}
			switch (camera.stereoMode) {
				case VRayCameraGoo.StereoModes.Off:
					settingsOutput.GetRenderer().SetImageSize(width, height);
					return;
				case VRayCameraGoo.StereoModes.LeftRight:
					width *= 2;
					break;
				case VRayCameraGoo.StereoModes.TopBottom:
					height *= 2;
					break;
			}

			settingsOutput.BmpWidth = outputResolution[0];
			settingsOutput.BmpHeight = outputResolution[1];
			settingsOutput.ImgWidth = width;
			settingsOutput.ImgHeight = height;

			// We're setting these to avoid possible GUI and API-specific behavior on the really obscure case of user
			//    changing stereoscopic mode without creating new renderer.
			settingsOutput.RgnTop = 0;
			settingsOutput.RgnLeft = 0;
			settingsOutput.RgnWidth = width;
			settingsOutput.RgnHeight = height;
			settingsOutput.RTop = 0;
			settingsOutput.RLeft = 0;
			settingsOutput.RWidth = width;
			settingsOutput.RHeight = height;
		}

		/// <summary>
		/// The shared "mtlVolumeToon" volume is kept in the environment's volume list only while
		/// some BRDFToonOverride plugin exists. When none exists, it is taken out of the list but
		/// the plugin itself is not deleted.
		/// </summary>
		private void SetMaterialToon(VRayRenderer renderer) {
			var settingsEnvironment = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");
			var volumeList = settingsEnvironment.GetValueAsList<Plugin>("environment_volume");
			var volumeToon = renderer.GetPlugin<VolumeVRayToon>("mtlVolumeToon");

			if (renderer.GetInstanceOf<VRay.Plugins.BRDFToonOverride>() != null) {
				if (volumeToon == null) {
					volumeToon = renderer.NewPlugin<VolumeVRayToon>("mtlVolumeToon");
					// When newly created, the volume is set to apply only to toon materials.
					volumeToon.ToonMaterialOnly = 1;
				}
				if (!volumeList.Contains(volumeToon)) {
					volumeList.Add(volumeToon);
					settingsEnvironment.SetValue("environment_volume", volumeList);
				}
			} else if (volumeToon != null && volumeList.Contains(volumeToon)) {
				volumeList.Remove(volumeToon);
				settingsEnvironment.SetValue("environment_volume", volumeList);
			}
		}

		private void SetAutoTransferFunction(VRayRenderer renderer) {
			VRayInterface.SetAutoTransferFunction(renderer.InstanceHandle);
		}

		private void WrapInTexNormalMap(VRayRenderer renderer) {
			VRayInterface.WrapInTexNormalMap(renderer.InstanceHandle);
		}

		/// <summary>
		/// Returns a map from each contributing component's GUID to the iterations it supplied,
		/// gathered from this object and all of its children.
		/// </summary>
		public Dictionary<Guid, HashSet<int>> GetActiveComponents() {
			var activeComponents = new Dictionary<Guid, HashSet<int>>();
			FillActiveComponents(activeComponents);
			return activeComponents;
		}

		public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations) {
			base.FillActiveComponents(componentIterations);
			// Camera and environment are required here, while timeline is optional.
			camera.FillActiveComponents(componentIterations);
			timeline?.FillActiveComponents(componentIterations);
			foreach (var light in lights) {
				light.FillActiveComponents(componentIterations);
			}
			foreach (var geom in geometry) {
				geom.FillActiveComponents(componentIterations);
			}
			environment.FillActiveComponents(componentIterations);
			foreach (var re in renderElements) {
				re.FillActiveComponents(componentIterations);
			}
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the copy shares its lists and child objects
		/// with the original.
		/// </summary>
		public override IGH_Goo Duplicate() {
			return MemberwiseClone() as IGH_Goo;
		}

		public override object ScriptVariable() {
			return new Scripting.VRayRenderer(OwnerGuid);
		}

		/// <summary>
		/// Values that feed the parameter hash, in a fixed order. The interactive flag and the
		/// animation range are not among them.
		/// </summary>
		public override IEnumerable<object> EnumParamHashSources {
			get {
				yield return engine;
				yield return sampler;
				yield return quality;
				yield return outputImage;
				yield return outputResolution;
				yield return camera;
				yield return lights;
				yield return geometry;
				yield return environment;
				yield return timeline;
				yield return renderElements;
				yield return swarm;
				yield return updateFrequency;
			}
		}
	}
}
