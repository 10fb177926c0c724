/*
 * Describes the plug-in library to Grasshopper, with its display name, icon, description,
 * identity, version and license, all returned as fixed values.
 */
using System;
using Rhino;
using Grasshopper.Kernel;
using System.Drawing;

namespace VRayForGrasshopper {
    public class VRayInfo : GH_AssemblyInfo {
        public override string Name {
            get {
                // Formats the library name with the number 8 appended.
                return String.Format("V-Ray For Grasshopper {0}", 8);
            }
        }

        public override Bitmap Icon {
            //Return a 24x24 pixel bitmap to represent this GHA library.
            get { 
                return Resource.VRay_Full;
            }
        }

        public override string Description {
            //Return a short string describing the purpose of this GHA library.
            get {
                return "V-Ray is a rendering plug-in for Rhinoceros.\nIn addition to supporting most standard Rhino features, V-Ray supports many third-party plug-ins.\nV-Ray for Rhino can be utilized as Interactive and Production(non-interactive) render engine that can run on the CPU, GPU(CUDA) or in Hybrid rendering mode";
            }
        }

        public override Guid Id {
            get {
                // Fixed GUID by which Grasshopper identifies the library; changing it makes the
                // library appear to be a different one.
                return new Guid("8ad00f9b-8da0-438a-b729-ffc0ded25eaf");
            }
        }

#pragma warning disable IDE0060, CS1591 // IDE: Remove unused parameter
        public override string AuthorName {
            //Return a string identifying you or your company.
            get {
                return "Example Render Labs";
            }
        }

        public override string AuthorContact {
            //Return a string representing your preferred contact details.
            get {
                return String.Format("{0}, Tel: {1}, support: {2}", "1 Example Street, Example City", "+000 0 000 000 0", "https://support.example/requests/new");
            }
        }
#pragma warning restore IDE0060, CS1591

        public override string Version {
            get {
                return "7.20.02.0";
            }    
        }

        public override GH_LibraryLicense License {
            get {
                // Marks the library as commercial.
                return GH_LibraryLicense.commercial;
            }
        }
    }
}
