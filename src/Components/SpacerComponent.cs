/*
 * Builds a spacer restraint for insulating glass units from a width and an axial elastic modulus,
 * and converts both from the user's units into internal ones before validating them. Width is read
 * in the document's length unit and turned into millimetres. The modulus goes through the
 * stiffness conversion of the current unit system. Invalid values stop the solve with an error and
 * no output; otherwise the restraint is wrapped for downstream components.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Resources;
using Galreren.Model.Restrains;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    public class SpacerComponent : GH_Component
    {
        public SpacerComponent() : base("Spacer", "S", "Creates spacer for insulating glass units (IGUs)", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESTRAINS]) { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The default of 1.0 is in document length units, so it becomes 1 mm only in a
            // millimetre document.
            pManager.AddNumberParameter("Width", "W", "Width of spacer", GH_ParamAccess.item, 1.0);
            // A default of 0 passes the later check, because only negative moduli are rejected.
            pManager.AddNumberParameter("Elastic Modulus", "E", "Axial elastic modulus (MPa - psi)", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Spacer", "S", "The created spacer", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If reading the width fails, it stays 0 and the positivity check below reports it.
            double width = 0;
            double E = 0;

            if (DA.GetData(0, ref width))
            {
                width = UnitsConvert.Convert(width, UnitsComponent.CurrentDocumentLength(), UnitsConvert.LengthUnits.mm);
            }

            if (DA.GetData(1, ref E))
            {
                E = UnitsComponent.ConvertFromUI(E, UnitsComponent.UnitsKinds.Stiffness, UnitsComponent.GetCurrentSystem());
            }

            if (width <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Width must be a positive value.");
                return;
            }

            if (E < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Elastic modulus must not be a negative value.");
                return;
            }

            var sp = new SpacerRestrain(width, E);
            DA.SetData(0, new GH_ObjectWrapper(sp));
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.SpacerIcon;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("273B14FC-327A-4FA1-9C79-0FDC5C274DBD"); }
        }
    }
}
