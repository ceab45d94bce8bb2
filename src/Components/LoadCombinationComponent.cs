/*
 * Builds one glass load combination per run from fourteen numeric load coefficients, an optional
 * list of interlayer shear values, a name and a usage code, and outputs it wrapped for downstream
 * components. Each built combination is stored in a per-run list indexed by RunCount - 1, and when
 * a rebuilt combination matches the stored one at the same index it takes over that entry's Guid.
 * The list is written to the Grasshopper file as JSON with embedded type names, and on reading
 * every "$type" entry is checked against a set of allowed assemblies and types before the list is
 * deserialized.
 */
using Grasshopper.Kernel;
using Galreren.Model.Combinations;
using Galreren.Model.LoadCases;
using Galreren.Model.Standards;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Rhino.DocObjects.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GlassHopper.Components
{
    public class LoadCombinationComponent : GH_Component
    {
        /// <summary>
        /// Floor applied to each interlayer shear value in the user's unit system before
        /// conversion, so an input of 0 or -5 becomes 0.01.
        /// </summary>
        public const double MinimumInterlayerShear = 0.01;

        /// <summary>
        /// Holds one combination per SolveInstance run of the current solution, at position
        /// RunCount - 1, and is what Write and Read persist; entries are only replaced or appended,
        /// so the list keeps as many entries as the largest run count seen.
        /// </summary>
        private List<GlassCombination> _combinations = new List<GlassCombination>();

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Resources.Resources.CombinationIcon;
        public override Guid ComponentGuid => new Guid("28241d6d-9a52-4cf4-a8a9-d6256aec1d84");

        public LoadCombinationComponent() : base("Load Combination", "LC", "Creates a load combination for the analysis", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Self Weight", "SW", "Glass self weight", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Wind Pressure", "WP", "Wind Pressure on the glass", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Wind Suction", "WS", "Wind Suction on the glass", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Snow", "S", "Snow weight on the glass", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Barrier 1", "B1", "Force of people pushing on the glass", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Barrier 2", "B2", "Force of people pushing on the glass", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Point load 1", "PL1", "Load concetrated", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Point load 2", "PL2", "Load concetrated", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Temperature Winter", "TW", "Winter min temperature", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Temperature Summer", "TS", "Summer max temperature", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Altitude Winter", "AW", "Winter Altitude", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Altitude Summer", "AS", "Summer Altitude", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Pressure Winter", "PW", "Winter Pressure", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Pressure Summer", "PS", "Summer Pressure", GH_ParamAccess.item, 0);

            // Optional list input; when unconnected the list stays empty and the combination gets
            // an empty override array.
            var para = pManager.AddNumberParameter("Interlayer Shears", "IS", "Shears of interlayers, following stratigraphy order (MPa - psi)", GH_ParamAccess.list);
            pManager[para].Optional = true;
            para = pManager.AddTextParameter("Name", "CN", "Combination name", GH_ParamAccess.item);
            pManager[para].Optional = true;
            para = pManager.AddIntegerParameter("Usage", "U", "Usage of combination", GH_ParamAccess.item);
            pManager[para].Optional = true;
            // Named values let the integer input be picked by usage name; out-of-range integers
            // are reset to 0 in SolveInstance.
            if (pManager[para] is Grasshopper.Kernel.Parameters.Param_Integer p)
            {
                p.ClearNamedValues();
                p.AddNamedValue(LoadCombinationUsages.Unused.ToString(), (int)LoadCombinationUsages.Unused);
                p.AddNamedValue(LoadCombinationUsages.Strength.ToString(), (int)LoadCombinationUsages.Strength);
                p.AddNamedValue(LoadCombinationUsages.Deflection.ToString(), (int)LoadCombinationUsages.Deflection);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Combination", "C", "Load combination", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // RunCount starts at 1 for the first run in a solution, so this is the zero-based slot
            // in _combinations for the current item.
            var index = RunCount - 1;

            double SW = 0;
            double WP = 0;
            double WS = 0;
            double SN = 0;
            double BA1 = 0;
            double BA2 = 0;
            double PT1 = 0;
            double PT2 = 0;
            double TW = 0;
            double TS = 0;
            double AW = 0;
            double AS = 0;
            double PW = 0;
            double PS = 0;

            var interlayerShear = new List<double>();
            var name = "";
            var usage = 0;

            // The first fourteen inputs all have a default of 0, so these reads normally succeed;
            // if any fails, the run ends with no output and _combinations is left unchanged.
            if (!DA.GetData(0, ref SW)) { return; }
            if (!DA.GetData(1, ref WP)) { return; }
            if (!DA.GetData(2, ref WS)) { return; }
            if (!DA.GetData(3, ref SN)) { return; }
            if (!DA.GetData(4, ref BA1)) { return; }
            if (!DA.GetData(5, ref BA2)) { return; }
            if (!DA.GetData(6, ref PT1)) { return; }
            if (!DA.GetData(7, ref PT2)) { return; }
            if (!DA.GetData(8, ref TW)) { return; }
            if (!DA.GetData(9, ref TS)) { return; }
            if (!DA.GetData(10, ref AW)) { return; }
            if (!DA.GetData(11, ref AS)) { return; }
            if (!DA.GetData(12, ref PW)) { return; }
            if (!DA.GetData(13, ref PS)) { return; }
            // The last three inputs are optional, so a failed read leaves the defaults: an empty
            // list, an empty name and usage 0.
            DA.GetDataList(14, interlayerShear);
            DA.GetData(15, ref name);
            DA.GetData(16, ref usage);


            // Restricts usage to 0, 1 or 2 before the cast to LoadCombinationUsages; for example 5
            // or -1 becomes 0.
            if (usage < 0 || usage > 2)
                usage = 0;

            // An empty or blank name becomes the run number, so the third run gets "Comb_3".
            if (string.IsNullOrWhiteSpace(name))
                name = "Comb_" + RunCount;

            var comb = new GlassCombination
            {
                Name = name,
                LimitState = LimitStates.ServiceArea,
                Usage = (LoadCombinationUsages)usage
            };


            // Only strictly positive coefficients create a load case, so zero or negative inputs
            // are left out; the fixed order of these lines sets the order of Coefficients that the
            // equality check below compares pairwise.
            if (SW > 0) comb.AddLoadCaseCoefficient(new LoadCase("Self Weight", LoadCase.LoadCaseTypes.SelfWeight), SW);
            if (WP > 0) comb.AddLoadCaseCoefficient(new LoadCase("Wind Pressure", LoadCase.LoadCaseTypes.WindPressure), WP);
            if (WS > 0) comb.AddLoadCaseCoefficient(new LoadCase("Wind Suction", LoadCase.LoadCaseTypes.WindSuction), WS);
            if (SN > 0) comb.AddLoadCaseCoefficient(new LoadCase("Snow", LoadCase.LoadCaseTypes.Snow), SN);
            if (BA1 > 0) comb.AddLoadCaseCoefficient(new LoadCase("Barrier 1", LoadCase.LoadCaseTypes.ConcentratedLoad), BA1);
            if (BA2 > 0) comb.AddLoadCaseCoefficient(new LoadCase("Barrier 2", LoadCase.LoadCaseTypes.ConcentratedLoad), BA2);
            if (PT1 > 0) comb.AddLoadCaseCoefficient(new LoadCase("Point load 1", LoadCase.LoadCaseTypes.ConcentratedLoad), PT1);
            if (PT2 > 0) comb.AddLoadCaseCoefficient(new LoadCase("Point load 2", LoadCase.LoadCaseTypes.ConcentratedLoad), PT2);
            if (TW > 0) comb.AddLoadCaseCoefficient(new ClimateLoadCase("Temperature Winter", ClimateLoadCase.Seasons.Winter, ClimateLoadCase.ClimateTypes.Temperature), TW);
            if (TS > 0) comb.AddLoadCaseCoefficient(new ClimateLoadCase("Temperature Summer", ClimateLoadCase.Seasons.Summer, ClimateLoadCase.ClimateTypes.Temperature), TS);
            if (AW > 0) comb.AddLoadCaseCoefficient(new ClimateLoadCase("Altitude Winter", ClimateLoadCase.Seasons.Winter, ClimateLoadCase.ClimateTypes.Altitude), AW);
            if (AS > 0) comb.AddLoadCaseCoefficient(new ClimateLoadCase("Altitude Summer", ClimateLoadCase.Seasons.Summer, ClimateLoadCase.ClimateTypes.Altitude), AS);
            if (PW > 0) comb.AddLoadCaseCoefficient(new ClimateLoadCase("Pressure Winter", ClimateLoadCase.Seasons.Winter, ClimateLoadCase.ClimateTypes.AtmosphericPressure), PW);
            if (PS > 0) comb.AddLoadCaseCoefficient(new ClimateLoadCase("Pressure Summer", ClimateLoadCase.Seasons.Summer, ClimateLoadCase.ClimateTypes.AtmosphericPressure), PS);

            for (int i = 0; i < interlayerShear.Count; i++)
            {
                // Each value is first raised to at least MinimumInterlayerShear, then converted
                // from the current UI system's stiffness unit, so 0.005 becomes 0.01 before
                // conversion.
                interlayerShear[i] = UnitsComponent.ConvertFromUI(Math.Max(interlayerShear[i], MinimumInterlayerShear), UnitsComponent.UnitsKinds.Stiffness, UnitsComponent.GetCurrentSystem());
            }

            comb.InterlayersShearModulesOverride = interlayerShear.ToArray();

            // An index past the end means this run has no earlier entry, so the new combination is
            // appended instead of compared.
            if (index < _combinations.Count)
            {
                // verify if equal to avoid to need to recalculate
                if (_combinations[index].Name == comb.Name &&
                    _combinations[index].Usage == comb.Usage &&
                    _combinations[index].InterlayersShearModulesOverride.SequenceEqual(comb.InterlayersShearModulesOverride))
                {
                    var equal = true;
                    // Differing coefficient counts already mean a different combination, so the
                    // element-wise loop is skipped.
                    if (_combinations[index].Coefficients.Count != comb.Coefficients.Count) { equal = false; }
                    if (equal)
                    {
                        for (int i = 0; i < _combinations[index].Coefficients.Count; i++)
                        {
                            Combination.LoadCaseCoefficient currC = _combinations[index].Coefficients[i];
                            Combination.LoadCaseCoefficient newC = comb.Coefficients[i];
                            // Two coefficients match only when the value, the load case's runtime
                            // type, its name and its SeasonType are all equal; the first mismatch
                            // stops the loop.
                            if (!currC.Coefficient.Equals(newC.Coefficient) ||
                                !currC.LoadCase.GetType().Equals(newC.LoadCase.GetType()) ||
                                !currC.LoadCase.Name.Equals(newC.LoadCase.Name) ||
                                !currC.LoadCase.SeasonType.Equals(newC.LoadCase.SeasonType))
                            {
                                equal = false;
                                break;
                            }
                        }
                    }
                    // A full match keeps the earlier Guid, so the new object carries the same
                    // identity as the one it replaces.
                    if (equal)
                        comb.Guid = _combinations[index].Guid;
                }
                // The stored entry is replaced whether or not it matched, so the slot always holds
                // the latest object.
                _combinations[index] = comb;
            }
            else
            {
                _combinations.Add(comb);
            }

            // The combination is wrapped as a generic object; the copy component unwraps it by
            // testing Value against GlassCombination.
            DA.SetData(0, new Grasshopper.Kernel.Types.GH_ObjectWrapper(comb));
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // TypeNameHandling.Auto writes a "$type" entry wherever the runtime type differs from
            // the declared one, such as a ClimateLoadCase held where a LoadCase is declared, which
            // lets Read restore the subclass.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize
            };

            var serializedValue = JsonConvert.SerializeObject(_combinations, settings);
            writer.SetString("Combination", serializedValue);


            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize
            };

            var serializedValue = "";

            // The type check runs before deserialization, so an unexpected type throws out of Read
            // before _combinations is assigned.
            if (reader.TryGetString("Combination", ref serializedValue))
            {
                EnsureKnownTypes(serializedValue);
                _combinations = JsonConvert.DeserializeObject<List<GlassCombination>>(serializedValue, settings);
            }
            else
            {
                // A file without the "Combination" key starts with an empty list.
                _combinations = new List<GlassCombination>();
            }

            return base.Read(reader);
        }

        internal static void EnsureKnownTypes(string json)
        {
            // JToken.Parse throws on malformed JSON; a value that parses to a single primitive
            // token contains no "$type" entries and is skipped.
            if (string.IsNullOrWhiteSpace(json) || !(JToken.Parse(json) is JContainer container))
                return;

            var binder = new DefaultSerializationBinder();
            // Searches every depth of the JSON, so nested load cases inside coefficients are
            // checked as well as the top-level list.
            foreach (var property in container.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                var value = (string)property.Value ?? "";
                int depth = 0, split = -1;
                // Finds the first comma outside square brackets, since generic type names carry
                // commas inside brackets; for "System.Collections.Generic.List`1[[X, A]],
                // mscorlib" the split falls after "]]", giving type
                // "System.Collections.Generic.List`1[[X, A]]" and assembly "mscorlib".
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == '[') depth++;
                    else if (value[i] == ']') depth--;
                    else if (value[i] == ',' && depth == 0) { split = i; break; }
                }
                // With no separating comma the whole value is the type name and the assembly name
                // is null.
                var typeName = split < 0 ? value.Trim() : value.Substring(0, split).Trim();
                var assemblyName = split < 0 ? null : value.Substring(split + 1).Trim();
                var type = binder.BindToType(assemblyName, typeName);
                if (!IsKnownType(type))
                    throw new JsonSerializationException($"Type '{value}' is not expected.");
            }
        }

        /// <summary>
        /// Accepts arrays by their element type and closed generics by their definition plus every
        /// type argument; other types pass if they come from the model assemblies, are primitive or
        /// enum, are one of string, decimal, Guid or DateTime, or sit in System.Collections.Generic
        /// in the same assembly as List&lt;&gt;. For example List&lt;GlassCombination&gt; passes
        /// because List&lt;&gt; meets the namespace rule and GlassCombination meets the assembly
        /// rule.
        /// </summary>
        private static bool IsKnownType(Type type)
        {
            if (type.IsArray)
                return IsKnownType(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsKnownType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsKnownType);

            var assembly = type.Assembly;
            return assembly == typeof(GlassCombination).Assembly ||
                   assembly == typeof(Combination).Assembly ||
                   assembly == typeof(LoadCase).Assembly ||
                   type.IsPrimitive || type.IsEnum ||
                   type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime) ||
                   (assembly == typeof(List<>).Assembly && type.Namespace == "System.Collections.Generic");
        }
    }
}
