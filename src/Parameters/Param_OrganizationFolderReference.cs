/*
 * Declares a hidden Grasshopper parameter that holds one organization folder reference per item,
 * under the GlassHopper analysis subcategory. Its fixed GUID identifies it in saved definitions.
 */
using GlassHopper.Types;
using Grasshopper.Kernel;

namespace GlassHopper.Parameters
{
    public class Param_OrganizationFolderReference : GH_Param<GH_OrganizationFolderReference>
    {
        public Param_OrganizationFolderReference() : base("Organization Folder", "OF", "Reference to an organization folder", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS], GH_ParamAccess.item)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("64941321-6320-490d-93b3-93bd8c964315");
    }
}
