/*
 * Provides two authentication components that differ only in their canvas attributes: one uses a
 * single button, the other a combo box plus a button. In both, pressing the button sets the
 * inherited _run flag and then expires the solution, so the base class solves again with the flag
 * already raised. The first is hidden from the ribbon and the second appears in the secondary
 * group.
 */
using GlassHopper.Attributes;
using Grasshopper.Kernel;
using System;

namespace GlassHopper.Components
{
    public class AuthComponentV1_OBSOLETE : AuthComponentBase
    {
        public AuthComponentV1_OBSOLETE()
        {
        }

        public override void CreateAttributes()
        {
            var att = new ComponentOneButtonAttributes(this, "Authenticate");
            att.ButtonPressed += () =>
            {
                // The flag is set before ExpireSolution(true), because passing true asks
                // Grasshopper to recompute right away and that solution must already see the flag.
                _run = true;
                ExpireSolution(true);
            };
            m_attributes = att;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid
        {
            // Saved documents find the component by this GUID, so changing it orphans existing
            // instances.
            get { return new Guid("4f270e4f-c453-48b3-aa4f-de914141941d"); }
        }
    }

    public class AuthComponentV2 : AuthComponentBase
    {
        public AuthComponentV2()
        {
        }

        public override void CreateAttributes()
        {
            var att = new ComponentComboPlusButtonAttributes(this, "Authenticate");
            att.ButtonPressed += () =>
            {
                _run = true;
                ExpireSolution(true);
            };
            m_attributes = att;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid
        {
            get { return new Guid("f7b1e443-0946-4078-be29-1e451641a15f"); }
        }
    }
}
