/*
 * Checks conditions inside a Grasshopper definition and reports one boolean, a "Test passed" or
 * "Test failed" message, and a check or cross icon. When the TrueFalse input gives data, every
 * item must be true and the other inputs are ignored. Otherwise A and B are compared pair by pair
 * with the operator chosen by CompareType. Each failing item adds an error and checking goes on,
 * so every failure is listed. A missing list, a length mismatch, a null item or an exception
 * during a comparison stops at once with a failed result.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GlassHopper.Resources;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace GlassHopper.Components
{
    public class TestAssertComponent
        : GH_Component
    {
        public TestAssertComponent()
            : base("Test Assert",
                "T",
                "Test a condition and obtain a visual feedback",
                "GlassHopper",
                GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESULTS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("TrueFalse", "TF", "True False input", GH_ParamAccess.list);
            pManager[0].Optional = true;
            pManager.AddGenericParameter("ValueA", "A", "First value to compare", GH_ParamAccess.list);
            pManager[1].Optional = true;
            pManager.AddGenericParameter("ValueB", "B", "Second value to compare", GH_ParamAccess.list);
            pManager[2].Optional = true;
            // Codes 0 to 6 match the switch cases in SolveInstance; any other code matches no case
            // and lets every pair pass.
            pManager.AddIntegerParameter("CompareType", "C", "Type of comparison", GH_ParamAccess.item, 0);
            Param_Integer param = (Param_Integer)pManager[3];
            param.AddNamedValue("Equals",0);
            param.AddNamedValue("Different",1);
            param.AddNamedValue("EpsilonEquals", 2);
            param.AddNamedValue("Greater",3);
            param.AddNamedValue("GreaterEquals",4);
            param.AddNamedValue("Less",5);
            param.AddNamedValue("LessEquals",6);
            // Used only by EpsilonEquals, as the largest allowed absolute difference.
            pManager.AddNumberParameter("Epsilon", "E", "Epsilon used for comparison", GH_ParamAccess.item, 0.00001);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Result", "R", "The test result", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clear message on GH canvas
            Message = "";
            // pass starts true and is only ever lowered, so one failing item fails the whole test.
            bool pass = true;

            // Case 1) Bool Evaluation
            List<bool> tFs = new List<bool>();
            try
            {
                // When this read fails, the method goes on to the value comparison.
                if (DA.GetDataList(0, tFs))
                {
                    for (int i = 0; i < tFs.Count; i++)
                    {
                        // E.g. inputs true, false, false add errors for items 1 and 2 and fail the
                        // test.
                        if (!tFs[i])
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Item {i} is false");
                            pass = false;
                        }
                    }
                    if (pass)
                    {
                        SetIconOverride(Resources.Resources.CheckIcon);
                        Message = "Test passed";
                        DA.SetData(0, true);
                    }
                    else
                    {
                        SetIconOverride(Resources.Resources.XIcon);
                        Message = "Test failed";
                        DA.SetData(0, false);
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                SetIconOverride(Resources.Resources.XIcon);
                Message = "Test failed";
                DA.SetData(0, false);
                return;
            }

            // Case 2) Value Evaluation
            List<GH_ObjectWrapper> aList = new List<GH_ObjectWrapper>();
            List<GH_ObjectWrapper> bList = new List<GH_ObjectWrapper>();
            int comparisonType = 0;
            double epsilon = 0.00001;
            try
            {
                // Reaching this point means TrueFalse gave no data, so A and B are both required.
                if (!DA.GetDataList(1, aList))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Missing A values");
                    SetIconOverride(Resources.Resources.XIcon);
                    Message = "Test failed";
                    DA.SetData(0, false);
                    return;
                }
                if (!DA.GetDataList(2, bList))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Missing B values");
                    SetIconOverride(Resources.Resources.XIcon);
                    Message = "Test failed";
                    DA.SetData(0, false);
                    return;
                }
                DA.GetData(3, ref comparisonType);
                DA.GetData(4, ref epsilon);

                // Pairs are matched by index, so the lists must be the same length; e.g. three A
                // values against two B values fail without comparing any pair.
                if (aList.Count != bList.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Different number of values");
                    SetIconOverride(Resources.Resources.XIcon);
                    Message = "Test failed";
                    DA.SetData(0, false);
                    return;
                }

                // With zero pairs the loop does nothing and the test passes.
                for (int i = 0; i < aList.Count; ++i)
                {
                    if (aList[i] == null || bList[i] == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "One or more passed values are null");
                        SetIconOverride(Resources.Resources.XIcon);
                        Message = "Test failed";
                        DA.SetData(0, false);
                        return;
                    }

                    object valA = aList[i].Value; // Use GetType() on object value, aList[i].GetType() just use GH ObjectWrapper 
                    object valB = bList[i].Value;

                    // Get Types and validate type
                    Type typeA = valA.GetType();
                    Type typeB = valB.GetType();
                    // Types are compared on the wrapped values, so values held in different types
                    // fail here even when they represent equal numbers.
                    if (typeA != typeB)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} are not of the same Type: A is {typeA.Name} while B is {typeB.Name}");
                        pass = false;
                        continue;
                    }
                    // When the type has a public Value property, it is read so the inner value is
                    // compared rather than the holder object. Since typeA equals typeB at this
                    // point, the lookup on typeA also fits valB.
                    var propA = typeA.GetProperty("Value");
                    if (propA != null)
                    {
                        valA = propA.GetValue(valA);
                    }
                    var propB = typeA.GetProperty("Value");
                    if (propB != null)
                    {
                        valB = propB.GetValue(valB);
                    }

                    IComparable comparableA = null;
                    IComparable comparableB = null;
                    // Codes 3 to 6 need IComparable; a pair that is not comparable fails and the
                    // loop moves on.
                    if (comparisonType > 2) // Comparable check
                    {
                        comparableA = valA as IComparable;
                        comparableB = valB as IComparable;
                        if (comparableA == null || comparableB == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} are not comparable");
                            pass = false;
                            continue;
                        }
                    }

                    // Run test based on dynamic casting
                    try
                    {
                        switch (comparisonType)
                        {
                            case 0: //Equal
                                // Equals compares the unwrapped values, so two doubles match only
                                // when exactly equal; EpsilonEquals allows a tolerance.
                                if (!valA.Equals(valB))
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} fail test");
                                    pass = false;
                                }
                                break;
                            case 1: //Different
                                if (valA.Equals(valB))
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} fail test");
                                    pass = false;
                                }
                                break;
                            case 2: // Epsilon Equal on doubles
                                try
                                {
                                    // The cast only unboxes a boxed double; any other inner type,
                                    // e.g. an int, throws and is reported as not numbers. With the
                                    // default epsilon, 1.000001 against 1.0 differ by 0.000001 and
                                    // pass.
                                    double iA = (double)valA;
                                    double iB = (double)valB;
                                    if (Math.Abs(iA - iB) > epsilon)
                                    {
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} fail test");
                                        pass = false;
                                    }
                                }
                                catch (Exception)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} are not numbers");
                                    pass = false;
                                }
                                break;
                            case 3: //Greater
                                // CompareTo returns a negative, zero or positive result; e.g. A =
                                // 5 and B = 3 give a positive result and pass Greater.
                                if (comparableA.CompareTo(comparableB) <= 0)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} fail test");
                                    pass = false;
                                }
                                break;
                            case 4: //GreaterEqual
                                if (comparableA.CompareTo(comparableB) < 0)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} fail test");
                                    pass = false;
                                }
                                break;
                            case 5: //Less
                                if (comparableA.CompareTo(comparableB) >= 0)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} fail test");
                                    pass = false;
                                }
                                break;
                            case 6: //LessEqual
                                if (comparableA.CompareTo(comparableB) > 0)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Items {i} fail test");
                                    pass = false;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from a comparison ends the whole solve with a failed result
                        // and leaves later pairs unchecked.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                        SetIconOverride(Resources.Resources.XIcon);
                        Message = "Test failed";
                        DA.SetData(0, false);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the comparisons, such as reading the inputs, and
                // reports them the same way.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                SetIconOverride(Resources.Resources.XIcon);
                Message = "Test failed";
                DA.SetData(0, false);
                return;
            }

            // Set icon, display status and output a single result
            if (pass)
            {
                // Reached only when every pair was checked; the icon override stays until the next
                // solve sets it again.
                SetIconOverride(Resources.Resources.CheckIcon);
                Message = "Test passed";
                DA.SetData(0, true);
            }
            else
            {
                SetIconOverride(Resources.Resources.XIcon);
                Message = "Test failed";
                DA.SetData(0, false);
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.obscure;
        /// <summary>
        /// The cross icon is the default until a solve overrides it.
        /// </summary>
        protected override Bitmap Icon => Resources.Resources.XIcon;
        public override Guid ComponentGuid => new Guid("08f8883f-427d-48dc-ba1c-764ce3d4b959");
    }
}
