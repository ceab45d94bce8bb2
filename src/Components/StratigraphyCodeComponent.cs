/*
 * Parses a slash-separated stratigraphy code into glass, interlayer and air-chamber layers and
 * returns them as a glass plate property. Segments at even positions are glass and those at odd
 * positions are gas gaps. A glass segment is either a single thickness or a string of single-digit
 * ply thicknesses followed by a dot and an interlayer count. The three materials are read from
 * wrapped inputs and checked by type, and the optional interlayer thickness is normalised to
 * millimetres. Any malformed segment reports an error and stops without output.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Resources;

using Galreren.Model.Materials;
using Galreren.Model.Sections.Glass;

using Galreren.Utilities.Units;
using System.Collections.Generic;

namespace GlassHopper.Components
{
    public class StratigraphyCodeComponent : GH_Component
    {
        public StratigraphyCodeComponent() : base(
            "Stratigraphy Code", 
            "S",
            "Create a glass stratigraphy object using a string code",
            "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STRATIGRAPHY])
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Code", "C", "The stratigraphy string code (mm - in)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Glass Material", "G", "The material used for glass layers", GH_ParamAccess.item);
            pManager.AddGenericParameter("Interlayer Material", "I", "The material used for inter-layers", GH_ParamAccess.item);
            pManager.AddGenericParameter("Gas Material", "A", "The material used for gas layers", GH_ParamAccess.item);
            // This input is optional, so the 0.38 mm default set in the solve is used when nothing
            // is connected.
            pManager.AddNumberParameter("Interlayer Thickness", "IT", "The thickness used for an inter-layer (default 0.38 mm - 0.01496063 in)", GH_ParamAccess.item);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("GlassStratigraphy", "G", "Stratigraphy of the glass", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string code = "";
            // One wrapper is reused for all three material reads. Each cast is checked right after
            // its read, before the next read overwrites the wrapper.
            GH_ObjectWrapper _wrapper = new GH_ObjectWrapper();
            double _interLayerThickness = 0.38; // defeult value in millimeters

            if (!DA.GetData(0, ref code)) { return; }
            if(!DA.GetData(1, ref _wrapper)) { return; }
            GlassMaterial material = _wrapper.Value as GlassMaterial;
            if(material == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid Glass material"); return; }
            if (!DA.GetData(2, ref _wrapper)) { return; }
            InterlayerMaterial interLayerMaterial = _wrapper.Value as InterlayerMaterial;
            if(interLayerMaterial == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid interlayer material"); return; }
            if(!DA.GetData(3, ref _wrapper)) { return; }
            AirMaterial airMaterial = _wrapper.Value as AirMaterial;
            if(airMaterial == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid Air material"); return; }
            // Only Metric and Imperial are handled. A metric value is taken as millimetres
            // already, and an imperial one as inches, so 0.015 in becomes 0.381 mm. Any other unit
            // system leaves the value unconverted.
            if (DA.GetData(4, ref _interLayerThickness))
            {
                // get the value and convert it to mm!
                UnitsComponent.UnitsSystems us = UnitsComponent.GetCurrentSystem();
                switch (us)
                {
                    case (UnitsComponent.UnitsSystems.Metric):
                        break;
                    case (UnitsComponent.UnitsSystems.Imperial):
                        _interLayerThickness = UnitsConvert.Convert(_interLayerThickness, UnitsConvert.LengthUnits.inch, UnitsConvert.LengthUnits.mm);
                        break;
                }
            }

            List<GlassLayer> layers = new List<GlassLayer>();
            // Example: 6/16/44.2 yields glass 6, an air chamber of 16, then plies 4 and 4 with one
            // interlayer of 2 × 0.38 = 0.76 mm between them.
            string[] _splitted = code.Split('/');
            for (int _i = 0; _i < _splitted.Length; _i++)
            {
                bool isGlass = _i % 2 == 0;
                string _word = _splitted[_i];
                if (isGlass) {
                    // one or more glass
                    var _glassesSplit = _word.Split('.');
                    // A segment without a dot is a monolithic pane. Its thickness may be decimal
                    // and is converted from UI length units; zero, negative or unparsable values
                    // are rejected.
                    if(_glassesSplit.Length == 1)
                    {
                        double _t;
                        if(!double.TryParse(_glassesSplit[0], out _t) || _t <= 0){
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid thichness value for monolithic glass: " + _glassesSplit[0]);
                            return;
                        }

                        layers.Add(new MonolithicGlass("", UnitsComponent.ConvertFromUI(_t, UnitsComponent.UnitsKinds.Lenght, UnitsComponent.GetCurrentSystem()), material));
                    }
                    else
                    {
                        int _count;
                        // Only the first two dot-separated parts are read. The count multiplies
                        // the single interlayer thickness rather than adding separate interlayer
                        // layers.
                        if(!int.TryParse(_glassesSplit[1], out _count) || _count <= 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid number of interlayers: " + _glassesSplit[1]);
                            return;
                        }
                        // Each character before the dot is one ply, so ply thicknesses are whole
                        // single digits 1–9 in UI units. A 0 or a non-digit stops the solve.
                        for (int j = 0; j < _glassesSplit[0].Length; j++)
                        {
                            string _gs = _glassesSplit[0].Substring(j, 1);
                            int _t;
                            if(!int.TryParse(_gs, out _t) || _t <= 0)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid thichness value for glass: " + _gs);
                                return;
                            }
                            layers.Add(new MonolithicGlass("", UnitsComponent.ConvertFromUI(_t, UnitsComponent.UnitsKinds.Lenght, UnitsComponent.GetCurrentSystem()), material));
                            // An interlayer goes only between consecutive plies, so n plies give
                            // n−1 interlayers. Its thickness is in millimetres and does not pass
                            // through the UI conversion used for plies.
                            if(j < _glassesSplit[0].Length - 1)
                                layers.Add(new Interlayer("", _interLayerThickness * _count, interLayerMaterial));

                        }

                    }
                }
                else
                {
                    double _gapThickness;
                    // Odd-position segments are gas gaps; their thickness may be decimal and must
                    // be positive.
                    if(!double.TryParse(_word, out _gapThickness) || _gapThickness <= 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid thichness value for gas: " + _word);
                        return;
                    }
                    layers.Add(new AirChamber("", UnitsComponent.ConvertFromUI(_gapThickness, UnitsComponent.UnitsKinds.Lenght, UnitsComponent.GetCurrentSystem()), airMaterial));
                }
            }
            // Layers are passed in the order they are written in the code.
            var sa = new GlassPlateProperty("", layers);
            DA.SetData(0, new GH_ObjectWrapper(sa));
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.StratigraphyCodeIcon;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("feba1ff2-b202-4fa3-bff3-a7a01e8037c3"); }
        }
    }
}
