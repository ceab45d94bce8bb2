/*
 * Holds one fixed identifier string per component as public constants, so each identifier is
 * written once and read by name everywhere else. The values are strings because a C# const cannot
 * hold a System.Guid, so a Guid has to be built from them, as in new
 * Guid(ComponentGuids.UnitsComponentGuid). Being const, they can serve as attribute arguments, and
 * their values are copied into referencing code at compile time, so an edit reaches that code only
 * after it is rebuilt.
 */
namespace GlassHopper.Helpers
{
    public static class ComponentGuids
    {
        /// <summary>
        /// Every entry uses the 8-4-4-4-12 hexadecimal layout that Guid.Parse accepts, and all
        /// values in the table are distinct; a malformed string would fail only when parsed, not at
        /// compile time.
        /// </summary>
        public const string AnalysisComponentGuid = "295ae9ce-7801-4efb-9ce9-5081240c300c";
        /// <summary>
        /// The V1 and V2 auth entries hold different values, so the two versions are separate
        /// identifiers and can both be referenced at once.
        /// </summary>
        public const string AuthComponentV1Guid = "4f270e4f-c453-48b3-aa4f-de914141941d";
        public const string AuthComponentV2Guid = "f7b1e443-0946-4078-be29-1e451641a15f";
        public const string BarrierLoadComponentGuid = "7a999403-9cb5-4f1e-95ab-48c85929dd04";
        /// <summary>
        /// The three climate entries share only a name prefix; their values are unrelated, so none
        /// can be derived from another.
        /// </summary>
        public const string ClimateAltitudeComponentGuid = "5ec233db-d0a8-412c-a892-9f5142ca3257";
        public const string ClimatePressureComponentGuid = "cd15c043-612c-4a96-999b-8d71fd1fa82e";
        public const string ClimateTemperatureComponentGuid = "f20ebacd-d9a0-48fe-baa9-0a312810f3c7";
        public const string EdgeRestraintByTypeComponentGuid = "323219c3-fce7-4d1b-a9e5-83c0722cb6e7";
        public const string EdgeRestraintComponentGuid = "70ef240b-9bed-49c4-89f6-2783eccbb684";
        /// <summary>
        /// As with the auth pair, the V1 and V2 glass analysis values differ and are not
        /// interchangeable.
        /// </summary>
        public const string GlassAnalysisComponentV1Guid = "06617b9c-53be-4424-8b4b-ef9f46a67818";
        public const string GlassAnalysisComponentV2Guid = "8b8d7a0f-822b-477f-bc5b-5b58982dc948";
        public const string GlassJobComponentGuid = "87cdc5ce-a6a7-4b68-a4fe-5f13035fdec3";
        public const string GlassReportComponentGuid = "7d72d9bf-6e38-4928-8008-6e1bf92f68db";
        public const string InterlayerCatalogueComponentGuid = "fb0e9fd0-f255-4560-8cb5-f80de80e295f";
        public const string LayerComponentGuid = "8b94adda-681c-47db-a1b9-8160de8f4753";
        /// <summary>
        /// The Copy, Paste and Shear variants each have their own value rather than reusing the
        /// base load combination entry.
        /// </summary>
        public const string LoadCombinationComponentGuid = "28241d6d-9a52-4cf4-a8a9-d6256aec1d84";
        public const string LoadCombinationCopyComponentGuid = "bade3091-ba81-4fcf-b50e-5fa419c9869a";
        public const string LoadCombinationPasteComponentGuid = "7dfa200c-7f92-4c9a-8bff-640e36073198";
        public const string LoadCombinationShearComponentGuid = "4ab60fba-5c63-4605-919a-4acb1864b2c6";
        public const string LoadConcentratedComponentGuid = "7a4743cb-0bad-4596-909a-ff92c56e928c";
        public const string LoadSelfWeightComponentGuid = "d7d0441e-6dac-4d59-bace-c8c984344aa5";
        public const string LoadSnowComponentGuid = "d9760b0a-75e7-4344-a5e6-ec2aa8b7843e";
        public const string LoadWindComponentGuid = "5f10422c-3627-470a-ba30-de249595c358";
        public const string LogoutComponentGuid = "34406f67-9c05-4d87-8620-a56918a08703";
        public const string MaterialAirComponentGuid = "12593d14-459c-46be-9454-b8d55315a643";
        public const string MaterialASTM1300GlassComponentGuid = "9a86ed33-e6c2-4c44-a498-e09732195a04";
        /// <summary>
        /// The _24 suffix belongs to the member name only; this value is unrelated to the plain
        /// ASTM1300 material entry above it.
        /// </summary>
        public const string MaterialASTM1300_24GlassComponentGuid = "582aecbd-526a-4702-a1d3-346ba102a199";
        public const string MaterialEN16612GlassComponentGuid = "36d3c420-1bbe-4ae9-b3a8-c2734b8608c8";
        public const string MaterialInterlayerComponentGuid = "7ca6c885-067f-4c3b-94d1-520baec0c68c";
        public const string MeshColorMapComponentGuid = "a6b32e84-ddf0-469f-be33-27e5588600a1";
        public const string MeshDisplacementComponentGuid = "b1763b00-aec9-41b0-b9f2-f552277abef6";
        public const string MeshSamplingComponentGuid = "3f5d8c4e-4846-41e1-85d4-53aecc2d05a6";
        public const string MeshSubdivideComponentGuid = "6c807231-578c-4c5f-b81c-1d76b235aef7";
        public const string OrganizationFoldersComponentGuid = "fbb14664-3d10-40ff-87b0-2512bbf14dbd";
        public const string PathToOrganizationFolderComponentGuid = "e563f50b-c14c-40ef-a64e-789e00e03858";
        public const string PointRestraintComponentGuid = "4281f54d-b0c8-405d-80b9-86218ee2950b";
        public const string QuadMeshRhinoComponentGuid = "09924f68-d285-41ab-ad7c-586be21f2ffa";
        public const string ReferenceTemperaturesComponentGuid = "ec870bc1-2eeb-4fa8-9ffc-22ce4276c429";
        public const string ResultCheckExtractorComponentGuid = "67a9b7e6-5f8b-414d-9737-206c6b35209e";
        public const string ResultExtractorComponentGuid = "967fc1ff-4b9a-4d3a-a5bb-aba40a037abb";
        public const string SealRestraintComponentGuid = "c96d1ff2-f33f-4a43-a1ef-27c162cf254a";
        public const string SpacerComponentGuid = "273b14fc-327a-4fa1-9c79-0fdc5c274dbd";
        /// <summary>
        /// Standard entries match the material ones by name (ASTM1300, ASTM1300_24, EN16612) but
        /// carry their own values, so a standard and a material never share an identifier.
        /// </summary>
        public const string StandardASTM1300ComponentGuid = "b3a25d01-aa20-4284-8fef-9d616e7c7d4f";
        public const string StandardASTM1300_24ComponentGuid = "1d71460e-644c-47e3-9f16-fa884667b865";
        public const string StandardEN16612ComponentGuid = "9903979e-1645-48a8-a089-feef587cab97";
        public const string StratigraphyCodeComponentGuid = "feba1ff2-b202-4fa3-bff3-a7a01e8037c3";
        public const string StratigraphyComponentGuid = "5cf542a4-1599-4b87-b2b3-4e631bed85f3";
        public const string StratigraphyMeshComponentGuid = "a13d5a92-23fa-4cce-808f-b3f9e001c598";
        public const string StructuralSiliconesCatalougueComponentGuid = "634684bc-85bb-4f05-b7fb-bb75534c133c";
        public const string TestAssertComponentGuid = "08f8883f-427d-48dc-ba1c-764ce3d4b959";
        /// <summary>
        /// Entries run in alphabetical order of member name; the order has no effect on any value.
        /// </summary>
        public const string UnitsComponentGuid = "213b1f09-34a9-492e-be95-4663869dcc52";
    }
}
