/*
 * Copies a list of load combinations to the clipboard as a tab-separated table when the
 * component's button is pressed. The button handler sets a flag and expires the solution; the next
 * SolveInstance clears the flag, reads the inputs, clones each combination while keeping its Guid,
 * and builds a header row plus one row per combination. Load case columns are the distinct load
 * cases over all combinations, and shear columns G1, G2, … follow the first combination's
 * interlayer count. The text is placed on the clipboard from a separate STA thread, and the
 * outcome is reported as a runtime message.
 */
using GlassHopper;
using GlassHopper.Attributes;
using Grasshopper.Kernel;
using Galreren.Model.Combinations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace GlassHopper.Components
{
    public class LoadCombinationCopyComponent : GH_Component
    {
        /// <summary>
        /// Set only by the button, so ordinary recomputes of the solution do nothing.
        /// </summary>
        private bool _run = false;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => GlassHopper.Resources.Resources.CombinationsCopyIcon;
        public override Guid ComponentGuid => new Guid("bade3091-ba81-4fcf-b50e-5fa419c9869a");

        public LoadCombinationCopyComponent() : base("Copy Load Combinations", "CC", "Copy load combinations to clipboard", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        public override void CreateAttributes()
        {
            var attrib = new ComponentOneButtonAttributes(this, "Copy");
            attrib.ButtonPressed += OnCopyPressed;

            m_attributes = attrib;
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Combinations", "C", "Load combinations", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (_run)
            {
                // Cleared before the inputs are read, so even an early return needs another button
                // press to retry.
                _run = false;
                Message = "";

                var combs = new List<GlassCombination>();
                var combGH = new List<Grasshopper.Kernel.Types.GH_ObjectWrapper>();

                if (!DA.GetDataList(0, combGH)) { return; }

                for (int i = 0; i < combGH.Count; i++)
                {
                    // Any item that is not a GlassCombination aborts the whole copy, with the
                    // item's position given from 1.
                    if (!(combGH[i].Value is GlassCombination comb))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong type for combination {i + 1}.");
                        return;
                    }
                    else
                    {
                        var newComb = comb.Clone() as GlassCombination;
                        newComb.Guid = comb.Guid;
                        combs.Add(newComb);
                    }
                }

                if (combs.Count > 0)
                {
                    // Load cases are gathered in first-seen order with duplicates removed by
                    // LoadCase equality; this list fixes both the header columns and the column
                    // order passed to each row.
                    var loadCases = combs.SelectMany(c => c.Coefficients).Select(c => c.LoadCase).Distinct().ToList();

                    // Values are written in kPa unless the current unit system is Imperial, in
                    // which case psi is used.
                    var pressureUnitsUsage = Galreren.Utilities.Units.UnitsConvert.PressureUnits.kPa;
                    if (UnitsComponent.GetCurrentSystem() == UnitsComponent.UnitsSystems.Imperial)
                        pressureUnitsUsage = Galreren.Utilities.Units.UnitsConvert.PressureUnits.psi;

                    string separator = "\t";

                    var header = new List<string>() { "Name", "Usage" };
                    header.AddRange(loadCases.Select(c => c.Name));
                    // Shear column count comes from the first combination only, so with three
                    // overrides there the header ends with G1, G2, G3.
                    header.AddRange(combs[0].InterlayersShearModulesOverride.Select((d, i) => $"G{i + 1}"));
                    var headerString = string.Join(separator, header.ToArray());

                    var rows = new List<string>();
                    foreach (var comb in combs)
                    {
                        rows.Add(comb.ToStringTableRow(loadCases, pressureUnitsUsage));
                    }

                    var text = string.Join("\n", new string[] { headerString }.Concat(rows));

                    try
                    {
                        Exception clipboardError = null;
                        // The WinForms clipboard needs an STA thread, so the call runs on a
                        // dedicated STA thread that is joined, and any exception it captured is
                        // rethrown here to be reported.
                        var th = new Thread(() => { try { Clipboard.SetText(text); } catch (Exception e) { clipboardError = e; } });
                        th.SetApartmentState(ApartmentState.STA);
                        th.Start();
                        th.Join();
                        if (clipboardError != null) throw clipboardError;
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Data copied to clipboard.");
                    }
                    catch (Exception ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Clipboard error: " + ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// ExpireSolution(true) starts a new solution, and with _run set that next SolveInstance
        /// performs the copy.
        /// </summary>
        private void OnCopyPressed() { _run = true; ExpireSolution(true); }
    }
}
