/*
 * Glass analysis component whose hooks for a third output are left empty, so it adds no mesh
 * output, sets nothing there, and is hidden from the component panels.
 */
using System;
using Grasshopper.Kernel;

namespace GlassHopper.Components
{
    public class GlassAnalysisComponentV1_OBSOLETE : GlassAnalysisComponentBase
    {
        public GlassAnalysisComponentV1_OBSOLETE() : base()
        {
        }

        protected override void AddData3Output(GH_OutputParamManager pManager)
        {
        }

        protected override void SetData3Mesh(IGH_DataAccess DA)
        {
        }

        /// <summary>
        /// Grasshopper matches saved components by this id, so changing it breaks documents that
        /// hold this component.
        /// </summary>
        public override Guid ComponentGuid =>
            // new GlassAnalysis guid is 8b8d7a0f-822b-477f-bc5b-5b58982dc948
            new Guid("06617b9c-53be-4424-8b4b-ef9f46a67818");

        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
