/*
 * Tells Grasshopper how to replace the obsolete auth component with AuthComponentV2 when an older
 * document is opened, matched by the two component ids.
 */
using System;
using GlassHopper.Components;
using Grasshopper.Kernel;

namespace GlassHopper.Upgrade
{
    public class AuthComponentUpgrade : IGH_UpgradeObject
    {
        public DateTime Version
        {
            get { return new DateTime(2025, 12, 15); }
        }

        public Guid UpgradeFrom
        {
            get { return new Guid("4f270e4f-c453-48b3-aa4f-de914141941d"); }
        }

        public Guid UpgradeTo
        {
            get { return new Guid("f7b1e443-0946-4078-be29-1e451641a15f"); }
        }

        /// <summary>
        /// Returns null if the target is not the obsolete type or if any step fails. All inputs are
        /// migrated, only output 0 maps to the new output 0, and the components are swapped last.
        /// </summary>
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var authComponent = target as AuthComponentV1_OBSOLETE;

            if (authComponent == null)
                return null;

            var upgraded = new AuthComponentV2();

            if (!GH_UpgradeUtil.MigrateInputParameters(authComponent, upgraded))
                return null;

            if (!GH_UpgradeUtil.MigrateOutputParameters(authComponent, upgraded, new int[] { 0 }, new int[] { 0 }))
                return null;

            if (GH_UpgradeUtil.SwapComponents(authComponent, upgraded))
                return upgraded;

            return null;
        }
    }
}
