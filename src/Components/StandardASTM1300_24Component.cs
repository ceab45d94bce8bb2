/*
 * Provides an ASTM E1300-24 standard object through a component without inputs. Each solve builds
 * a new default StandardASTM1300_24 and places it, wrapped in a GH_ObjectWrapper, on the single
 * output. It shares its short name ASTM with the E1300-16 component, which is told apart by full
 * name and icon.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Resources;
using Galreren.Model.Standards;

namespace GlassHopper.Components
{
    public class StandardASTM1300_24Component : GH_Component
    {
        public StandardASTM1300_24Component() : base(
            "Standard ASTM E1300-24",
            "ASTM",
            "Creates an ASTM E1300-24 standard",
            "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STANDARD])
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Standard", "S", "The standard object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new instance is made on every solve, so an object handed out earlier is not reused
            // by a later solve.
            var std = new StandardASTM1300_24();
            DA.SetData(0, new GH_ObjectWrapper(std));
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return GlassHopper.Resources.Resources.ASTM1300_24Icon; }
        }

        /// <summary>
        /// Saved definitions reference the component by this GUID, which must stay distinct from
        /// the E1300-16 component's.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1d71460e-644c-47e3-9f16-fa884667b865"); }
        }
    }
}
