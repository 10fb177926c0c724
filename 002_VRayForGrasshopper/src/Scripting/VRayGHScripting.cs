/*
 * Script-facing handles that store only a component's Guid and look up the live component on every
 * call. If the lookup fails, each method returns false or null, or does nothing. Renderer methods
 * either act immediately (render, single-frame export) or pass a request to the component's
 * Schedule method, in which case the returned path simply echoes the input. Camera methods copy
 * settings to or from a Rhino viewport.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System;
using Rhino.Display;
using VRay;
using VRayForGrasshopper.Scripting;

namespace VRayForGrasshopper.Scripting
{
    public abstract class VRayScriptVariable<T> where T : VRayComponent
    {
        protected VRayScriptVariable(Guid ownerGuid)
        {
            Id = ownerGuid;
        }

        /// <summary>
        /// The lookup runs on every access and can return null, for example after the component is
        /// deleted. Every caller therefore checks the result once and keeps it in a local variable.
        /// </summary>
        protected T Component =>
            VRayGlobal.FindComponentInstance<T>(Id);

        protected Guid Id { get; set; }
    }

    /// <summary>
    /// Provides class to control various properties of the <see cref="VRayRendererComponent"/>.
    /// </summary>
    public class VRayRenderer : VRayScriptVariable<VRayRendererComponent>
    {
        internal VRayRenderer(Guid ownerGuid) : base(ownerGuid)
        { }

        public bool RenderAnimation()
        {
            var comp = Component;
            // Comparing with true turns a null component into false instead of a null bool.
            return comp?.Schedule(VRayRendererComponent.ScheduleTypes.RenderAnimation) == true;
        }

        /// <inheritdoc cref="VRayRendererComponent.Render()"/>
        public bool Render(bool interactive = false, bool sync = false)
        {
            var comp = Component;
            if (comp == null)
                return false;

            // The interactive flag is passed through, but sync is handled here: when set, the call
            // blocks on the component's Renderer until rendering ends.
            comp.Render(interactive);
            if (sync)
                comp.Renderer.WaitForRenderEnd();

            return true;
        }

        public bool ExportCloud()
        {
            var comp = Component;
            if (comp == null)
                return false;

            return comp.Schedule(VRayRendererComponent.ScheduleTypes.ExportCloud, null);
        }

        /// <inheritdoc cref="VRayRendererComponent.ExportProxies" />
        public string ExportProxy(string filePath, bool animated = false)
        {
            var comp = Component;
            if (comp == null)
                return null;

            // When animated is set, the export is only scheduled. The returned path is the input
            // unchanged and does not confirm that a file was written.
            if (animated)
            {
                if (comp.Schedule(VRayRendererComponent.ScheduleTypes.ExportProxies, filePath) == false)
                    return null;

                return filePath;
            }
            else
            {
                // For a single frame, the result is whatever ExportProxies returns.
                return comp.ExportProxies(filePath);
            }
        }

        /// <inheritdoc cref="VRayRendererComponent.ExportScene" />
        public string ExportScene(string filePath, bool animated = false)
        {
            var comp = Component;
            if (comp == null)
                return null;

            if (animated)
            {
                if (comp.Schedule(VRayRendererComponent.ScheduleTypes.ExportScene, filePath) == false)
                    return null;

                return filePath;
            }
            else
            {
                // Same split as ExportProxy: a scheduled export echoes filePath, while an
                // immediate export returns the component's own result.
                return comp.ExportScene(filePath);
            }
        }

        public string ExportSequence(string filePath)
        {
            var comp = Component;
            if (comp == null)
                return null;

            // Sequence export is always scheduled, so success yields the caller's path and a
            // refused request yields null.
            return comp.Schedule(VRayRendererComponent.ScheduleTypes.ExportSequence, filePath) ? filePath : null;
        }
    }

    /// <summary>
    /// Provides class to control various properties of the <see cref="VRayCameraComponent"/>.
    /// </summary>
    public class VRayCamera : VRayScriptVariable<VRayCameraComponent>
    {
        internal VRayCamera(Guid ownerGuid) : base(ownerGuid)
        { }

        /// <inheritdoc cref="VRayCameraComponent.ToViewport" />
        public void ToView(RhinoViewport viewport, bool redraw = true)
        {
            var comp = Component;
            // If the component is not found, nothing happens and no error is reported.
            comp?.ToViewport(viewport, redraw);
        }

        /// <inheritdoc cref="VRayCameraComponent.FromViewport" />
        public void FromView(RhinoViewport viewport, bool expireSolution = true)
        {
            var comp = Component;
            comp?.FromViewport(viewport, expireSolution);
        }

        /// <inheritdoc cref="ToView" />
        public void ToActiveView(bool redraw = true)
        {
            // Uses VRayGlobal.ActiveRhinoViewport as the target and then follows ToView, including
            // its silent no-op when the component is missing.
            ToView(VRayGlobal.ActiveRhinoViewport, redraw);
        }

        /// <inheritdoc cref="FromView" />
        public void FromActiveView(bool expireSolution = true)
        {
            FromView(VRayGlobal.ActiveRhinoViewport, expireSolution);
        }
    }
}
