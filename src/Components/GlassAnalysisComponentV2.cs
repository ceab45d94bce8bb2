using System;
using Grasshopper.Kernel;

namespace GlassHopper.Components
{
    /// <summary>
    /// Adds a fourth output, index 3, that carries the mesh the glass analysis used, converted into
    /// a Rhino mesh.
    /// </summary>
    public class GlassAnalysisComponentV2: GlassAnalysisComponentBase
    {
        public GlassAnalysisComponentV2() : base()
        {
        }

        protected override void AddData3Output(GH_OutputParamManager pManager)
        {
            // manages the additional output parameters (mesh)
            pManager.AddMeshParameter("Used Mesh", "UM", "Mesh used in the glass analysis", GH_ParamAccess.item);
        }

        /// <summary>
        /// The scale factor is one metre expressed in the document's length unit, so the mesh is
        /// scaled from metres into document units. For a document in millimetres the factor is
        /// 1000.
        /// </summary>
        protected override void SetData3Mesh(IGH_DataAccess DA)
        {
            // converts the analysed mesh to a rhino mesh
            Rhino.Geometry.Mesh rMesh = Converter.GhMeshConverter.ToGhMesh(_glassModelData.Mesh, Galreren.Utilities.Units.UnitsConvert.Convert(1, Galreren.Utilities.Units.UnitsConvert.LengthUnits.m, UnitsComponent.CurrentDocumentLength()));

            // sets the rhino mesh object in the output
            DA.SetData(3, rMesh);
        }

        /// <summary>
        /// This GUID must stay fixed so that saved documents still resolve to this component.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("8b8d7a0f-822b-477f-bc5b-5b58982dc948");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
