/*
 * Lets Grasshopper replace the obsolete glass analysis component in opened documents with
 * GlassAnalysisComponentV2, using the same migrate-then-swap steps as the auth upgrade.
 */
using System;
using GlassHopper.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace GlassHopper.Upgrade
{
    public class GlassAnalysisComponentUpgrade : IGH_UpgradeObject
    {
        public DateTime Version
        {
            get { return new DateTime(2025, 11, 11); }
        }

        public Guid UpgradeFrom
        {
            get { return new Guid("06617b9c-53be-4424-8b4b-ef9f46a67818"); }
        }

        public Guid UpgradeTo
        {
            get { return new Guid("8b8d7a0f-822b-477f-bc5b-5b58982dc948"); }
        }

        /// <summary>
        /// A target of another type, or any failed step, gives null. All inputs are migrated,
        /// outputs 0, 1 and 2 map to the same indices on the new component, and only after that is
        /// the old component swapped out.
        /// </summary>
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var gac = target as GlassAnalysisComponentV1_OBSOLETE;

            if (gac == null)
                return null;

            var upgraded = new GlassAnalysisComponentV2();

            if (!GH_UpgradeUtil.MigrateInputParameters(gac, upgraded))
                return null;

            if (!GH_UpgradeUtil.MigrateOutputParameters(gac, upgraded, new int[] { 0, 1, 2 }, new int[] { 0, 1, 2 }))
                return null;

            if (GH_UpgradeUtil.SwapComponents(gac, upgraded))
                return upgraded;

            return null;
        }
    }
}
