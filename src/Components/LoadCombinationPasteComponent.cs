/*
 * Builds glass load combinations from a tab-delimited table copied to the clipboard, and keeps
 * them on the component. Pressing the button sets a one-shot flag and expires the solution. The
 * next solve then collects load cases from the input loads and the interlayer count from the
 * stratigraphy, and reads the clipboard on an STA thread. It parses the first line as headers and
 * each later line as one combination. Solves without the flag just output the stored list, which
 * Write and Read carry through document saves as JSON, so pasted combinations stay without pasting
 * again.
 */
using Grasshopper.Kernel;
using GlassHopper.Attributes;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.Threading;
using Newtonsoft.Json;
using Grasshopper.Kernel.Types;
using Galreren.Model;
using Galreren.Model.Combinations;
using Galreren.Model.LoadCases;
using Galreren.Model.Loads;
using System.Linq;
using GH_IO.Serialization;
using Galreren.Model.Sections.Glass;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    public class LoadCombinationPasteComponent : GH_Component
    {
        /// <summary>
        /// One-shot flag set by the button. SolveInstance clears it first thing, so only the solve
        /// triggered by the press parses the clipboard.
        /// </summary>
        private bool _run = false;
        /// <summary>
        /// Last parsed result. It is output on every solve and is the only state persisted by Write
        /// and Read, so it must serialize as a list of GlassCombination.
        /// </summary>
        private List<GlassCombination> _combinations = new List<GlassCombination>();

        public LoadCombinationPasteComponent()
          : base("Paste Load Combinations", "PC", "Paste load combinations from clipboard", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        public override void CreateAttributes()
        {
            // Replaces the default attributes with a single-button UI whose press is routed to
            // OnPastePressed.
            m_attributes = new ComponentOneButtonAttributes(this, "Paste");
            (m_attributes as ComponentOneButtonAttributes).ButtonPressed += () => OnPastePressed();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Loads", "L", "Loads to use durig analysis", GH_ParamAccess.list);
            pManager.AddGenericParameter("Stratigraphy", "S", "Stratigraphy of glass layers", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Combinations", "C", "Take combinations from clipboard", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without the flag this block is skipped and the stored list is output again. Every
            // early return below comes after the flag is cleared and before SetDataList, so that
            // solve outputs nothing and the next solve outputs whatever list is stored.
            if (_run)
            {
                _run = false;
                Message = "";
                List<GH_ObjectWrapper> listLoads = new List<GH_ObjectWrapper>();
                // Distinct load cases referenced by the input loads, deduplicated by the set's
                // equality. They are handed to each row parse together with the interlayer count.
                var uniqueLoadCases = new HashSet<LoadCaseBase>();                

                if (!DA.GetDataList(0, listLoads))
                    return;

                foreach (var o in listLoads)
                {
                    // Items that are not a Load are skipped silently rather than reported.
                    var load = o.Value as Load;
                    if (load == null) continue;
                    
                    // Clone the load to avoid modifying the original
                    load = (Load)load.Clone();

                    uniqueLoadCases.Add(load.LoadCase);
                }
                GH_ObjectWrapper wrapper = new GH_ObjectWrapper();
                int interlayerCount = 0;
                if (!DA.GetData<GH_ObjectWrapper>(1, ref wrapper))
                    return;
                var stratigraphy = wrapper.Value as GlassPlateProperty;
                if (stratigraphy == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong stratigraphy object");
                    return;
                }
                // Only the interlayer count is taken from the stratigraphy; it is passed to every
                // row parse.
                interlayerCount = stratigraphy.CountInterlayers;

                // Reset here, so a paste that stops after this point leaves an empty list, which
                // later solves output and Write saves.
                _combinations = new List<GlassCombination>();
                string clipboardText = "";
                var pressureUnits = UnitsConvert.PressureUnits.kPa;
                // Pressure values in the table are read as kPa, or as psi when the global units
                // system is Imperial.
                if(UnitsComponent.GetCurrentSystem()== UnitsComponent.UnitsSystems.Imperial) pressureUnits = UnitsConvert.PressureUnits.psi;

                // Read clipboard as tab-delimited text (STA thread)
                try
                {
                    Exception clipboardError = null;
                    // Clipboard access needs an STA thread, so the read runs on a dedicated one.
                    // Join blocks until it finishes, and any exception is captured and rethrown on
                    // this thread, because it would not otherwise reach this try block.
                    var t = new Thread(() => { try { clipboardText = Clipboard.GetText(); } catch (Exception e) { clipboardError = e; } });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                    t.Join();
                    if (clipboardError != null) throw clipboardError;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Data read from clipboard.");
                }
                catch (Exception ex)
                {
                    // A failed read leaves clipboardText empty, so the empty-text check below then
                    // stops the solve.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Clipboard error: " + ex.Message);
                }

                if (string.IsNullOrWhiteSpace(clipboardText))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Clipboard text is empty.");
                    return;
                }

                // Split text into non-empty lines
                string[] lines = clipboardText.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length < 2)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Number of lines too low.");
                    return; // need at least header + one data row
                }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Number of lines: {lines.Length}.");

                // The first line is the header row, and every later row is parsed against what it
                // returns.
                var headerDict = GlassCombination.FromStringTableHeaders(lines[0]);
                if (headerDict.Count < 2)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Number of header columns too low.");
                    return;
                }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Number of header columns: {headerDict.Count}.");

                // Rows whose parse returns false are skipped with no message of their own.
                for (int r = 1; r < lines.Length; r++)
                {
                    GlassCombination comb = new GlassCombination();
                                       
                    if (comb.FromStringTableRow(lines[r], uniqueLoadCases, interlayerCount, headerDict, pressureUnits))
                    {                        
                        string baseName = comb.Name;
                        string finalName = baseName;
                        // A duplicate name gets the smallest free numeric suffix. With 'ULS' and
                        // 'ULS (1)' already kept, a third 'ULS' becomes 'ULS (2)'. Only
                        // combinations already added are checked, so names of rows dropped by the
                        // coefficient filter below are not reserved.
                        if (_combinations.Any(c => c.Name == finalName))
                        {
                            int suffix = 1;
                            while (_combinations.Any(c => c.Name == $"{baseName} ({suffix})"))
                                suffix++;
                            finalName = $"{baseName} ({suffix})";
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Combination name changed from '{baseName}' to '{finalName}'.");
                        }
                        comb.Name = finalName;

                        if (comb.Coefficients.Any(c => c.Coefficient != 0))
                            // Add the combination to the list if it has at least one non-zero coefficient
                            _combinations.Add(comb);
                    } 
                }
            }
            // Runs on every solve and wraps each stored combination, so downstream generic
            // parameters receive the objects themselves.
            DA.SetDataList(0, _combinations.Select(c => new GH_ObjectWrapper(c)).ToList());
        }

        public override bool Write(GH_IWriter writer)
        {
            // Auto type names let derived types inside the list come back as the same types in
            // Read. Ignoring reference loops keeps cyclic object graphs from failing
            // serialization.
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            string serializedValue = JsonConvert.SerializeObject(_combinations, settings);
            // Stored under the same key that Read looks up, before the base component data is
            // written.
            writer.SetString("Combinations", serializedValue);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            string serializedValue = "";
            // A file saved without this key gives an empty list instead of keeping stale data.
            if (reader.TryGetString("Combinations", ref serializedValue))
            {
                // Runs on the raw JSON before deserializing, using the same helper as the other
                // combination component.
                LoadCombinationComponent.EnsureKnownTypes(serializedValue);
                _combinations = JsonConvert.DeserializeObject<List<GlassCombination>>(serializedValue, settings);
            }
            else _combinations = new List<GlassCombination>();

            return base.Read(reader);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => GlassHopper.Resources.Resources.CombinationsPasteIcon;
        public override Guid ComponentGuid => new Guid("7dfa200c-7f92-4c9a-8bff-640e36073198");

        private void OnPastePressed()
        {
            // The flag must be set before expiring, since ExpireSolution(true) schedules the solve
            // that checks it.
            _run = true;
            ExpireSolution(true);
        }
    }
}
