/*
 * Assembles a glass plate property from a list of layer objects and checks that they alternate
 * correctly. A single flag records whether the next valid layer must be glass. Glass clears the
 * flag, while an interlayer or air chamber is accepted only when the flag is clear and then sets
 * it again. Items that are not glass layers are skipped with a warning, and the sequence must end
 * on glass. Any ordering error stops the solve without output.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Resources;

using Galreren.Model.Sections.Glass;
using System.Collections.Generic;

namespace GlassHopper.Components
{
    public class StratigraphyComponent : GH_Component
    {
        public StratigraphyComponent() : base(
            "Stratigraphy", 
            "S",
            "Create a glass stratigraphy object",
            "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STRATIGRAPHY])
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Layers", "L", "List of layers composing the stratigraphy", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("GlassStratigraphy", "G", "Stratigraphy of the glass", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starts true because the first valid layer must be glass.
            bool _glassExpected = true;
            List<GH_ObjectWrapper> _wrappers = new List<GH_ObjectWrapper>();
            DA.GetDataList(0, _wrappers);
            List<GlassLayer> _layers = new List<GlassLayer>();
            // Example: glass, interlayer, glass, air, glass passes. Glass, air, interlayer fails
            // at index 2, because glass is expected after the air chamber.
            for(int _i = 0; _i < _wrappers.Count; _i++)
            {
                GH_ObjectWrapper _w = _wrappers[_i];
                // Anything that is a GlassLayer but neither an AirChamber nor an Interlayer is
                // treated as glass in the last branch.
                GlassLayer _l = _w.Value as GlassLayer;
                if(_l != null)
                {
                    if(_w.Value is AirChamber)
                    {
                        if (_glassExpected)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid air chamber in position {_i}, expecting Glass.");
                            return;
                        }
                        _glassExpected = true;
                        _layers.Add(_l);
                    }
                    else if(_w.Value is Interlayer)
                    {
                        // Index 0 gets its own message, though the flag would reject it anyway. If
                        // a skipped invalid item comes first, an interlayer at index 1 gets the
                        // general message instead.
                        if(_i == 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Stratigraphy cannot start with an interlayer.");
                            return;
                        }
                        if (_glassExpected)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid interlayer in position {_i}, expecting Glass.");
                            return;
                        }
                        _glassExpected = true;
                        _layers.Add(_l);
                    }
                    else
                    {
                        if (!_glassExpected)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid glass in position {_i}, expecting Interlayer or Air Chamber.");
                            return;
                        }
                        _glassExpected = false;
                        _layers.Add(_l);
                    }
                }
                else
                {
                    // The skipped item leaves the flag unchanged, so the next valid layer is
                    // checked against the same expectation. Reported positions are indices in the
                    // input list and count skipped items.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Invalid layer found in position {_i}.");
                }
            }
            // This also catches an empty or all-invalid list, since the flag is still true.
            if (_glassExpected)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Stratigraphy must end with a glass layer.");
                return;
            }
            var sa = new GlassPlateProperty("", _layers);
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
                return GlassHopper.Resources.Resources.StratigraphyIcon;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("5cf542a4-1599-4b87-b2b3-4e631bed85f3"); }
        }
    }
}
