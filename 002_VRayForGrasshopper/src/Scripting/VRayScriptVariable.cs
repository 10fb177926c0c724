/*
 * Holds the instance GUID of a renderer component and looks that component up again in the active
 * canvas's document on each access, so it returns null when the component has gone or is of
 * another type. The internal constructor means only this assembly can derive from the abstract
 * class.
 */
using Grasshopper;
using System;

namespace VRayForGrasshopper.Scripting
{
    public abstract class VRayScriptVariable
    {
        internal VRayScriptVariable(Guid ownerGuid)
        {
            Id = ownerGuid;
        }

        protected VRayRendererComponent Component
        {
            get
            {
                // The renderer type here resolves outside the Legacy namespace.
                return Instances.ActiveCanvas.Document.FindComponent(Id) as VRayRendererComponent;
            }
        }

        protected Guid Id { get; set; }
    }
}
