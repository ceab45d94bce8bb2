// Stand-in for the vendor's web API: a plain plate solution in place of the vendor's finite-element solver.
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using Galreren.Geometry;
using Galreren.Geometry.Meshes;
using Galreren.Model.Combinations;
using Galreren.Model.FiniteElementAnalysis;
using Galreren.Model.Loads;
using Galreren.Model.Materials;
using Galreren.Model.Results;
using Galreren.Model.Results.Glass;
using Galreren.Model.Sections.Glass;
using Galreren.Model.Standards;

namespace GlassHopper.Stubs;

/// <summary>A model the stand-in cannot analyse: answered with 400 and the message.</summary>
public class ModelException(string message) : Exception(message);

/// <summary>
/// The pane is the mesh's extent: a rectangle a x b (m) in the mesh's plane, simply supported on its four sides, under
/// the combination's net pressure q normal to the pane (N/mm², + along the mesh normal = from inside to outside).
/// Navier's first term: w = 16 q / (π⁶ D (1/a² + 1/b²)²) · sin(πx/a) sin(πy/b), with D = Σ E t³ / 12(1 - ν²) over all
/// the glass plies (they share the load in proportion to their bending stiffness and deflect together). Each ply bends
/// about its own mid-plane: σ = E z / (1 - ν²) (κ + ν κ') at z = ±t/2, + = outside face.
/// </summary>
public static class PlateAnalysis
{
    public static GlassAnalysisOutput Run(GlassAnalysisInput input)
    {
        var mesh = input.Mesh;
        if (mesh == null || mesh.Vertices.Count < 3 || mesh.Faces.Count == 0) throw new ModelException("The model has no mesh.");
        var layers = input.Stratigraphy?.Layers ?? new List<GlassLayer>();
        var glass = Enumerable.Range(0, layers.Count).Where(i => layers[i] is MonolithicGlass { LayerMaterial: GlassMaterial, Thickness: > 0 }).ToArray();
        if (glass.Length == 0) throw new ModelException("The stratigraphy has no glass layer.");
        if (input.Combinations == null || input.Combinations.Count == 0) throw new ModelException("The model has no load combination.");
        var deflectionLimit = (input.AnalysisOptions ?? new AnalysisOptions()).DeflectionLimit;
        if (deflectionLimit <= 0) throw new ModelException("The deflection limit must be positive.");

        var pane = new Pane(mesh);
        var stiffness = glass.Sum(i => Stiffness(layers[i]));
        if (!(stiffness > 0)) throw new ModelException("The glass layers have no bending stiffness (E, thickness).");
        var output = new GlassAnalysisOutput
        {
            ResultStresses = new(), ResultDisplacements = new(), Layers = new(),
            StressesULS = Array.Empty<GlassPackagesStressesResult>(), DisplacementsSLS = Array.Empty<GlassPackagesDisplacementsResult>()
        };
        for (var k = 0; k < glass.Length; k++)
            output.Layers[glass[k]] = FormattableString.Invariant($"Glass {k + 1}, {layers[glass[k]].Thickness:0.##} mm");

        foreach (var combination in input.Combinations)
        {
            var q = combination.Coefficients.Sum(c => c.Coefficient * input.Loads.Where(l => l.LoadCase?.Name == c.LoadCase?.Name).Sum(l => Pressure(l, pane, layers)));
            var amplitude = 16 * q / (Math.Pow(Math.PI, 6) * stiffness * Math.Pow(1 / (pane.A * pane.A) + 1 / (pane.B * pane.B), 2)); // mm
            var stresses = new ResultStressF[glass.Length][][];
            var displacements = new ResultDisplacementF[glass.Length][][];
            for (var k = 0; k < glass.Length; k++)
            {
                stresses[k] = new[] { new ResultStressF[pane.Count], new ResultStressF[pane.Count] };
                displacements[k] = new[] { new ResultDisplacementF[pane.Count], new ResultDisplacementF[pane.Count] };
                var layer = layers[glass[k]];
                var material = (GlassMaterial)layer.LayerMaterial;
                for (var j = 0; j < pane.Count; j++)
                {
                    var (w, wxx, wyy, wxy) = pane.Deflection(j, amplitude);
                    for (var side = 0; side < 2; side++)
                    {
                        var z = (side == (int)Side.Exterior ? 0.5 : -0.5) * layer.Thickness;
                        var e = material.ElasticModulus / (1 - material.Ni * material.Ni);
                        stresses[k][side][j] = pane.Global(-z * e * (wxx + material.Ni * wyy), -z * e * (wyy + material.Ni * wxx), -z * e * (1 - material.Ni) * wxy);
                        displacements[k][side][j] = new ResultDisplacementF { D1 = (float)(w * pane.Normal.X), D2 = (float)(w * pane.Normal.Y), D3 = (float)(w * pane.Normal.Z) };
                    }
                }
            }
            output.ResultStresses[combination.Guid] = stresses;
            output.ResultDisplacements[combination.Guid] = displacements;

            var serviceability = combination.LimitState is LimitStates.SERVICEABILITY_SLS or LimitStates.SERVICEABILITY_SLS_W
                || combination.LimitState == LimitStates.ServiceArea && combination.Usage == LoadCombinationUsages.Deflection;
            if (!serviceability)
                output.StressesULS = output.StressesULS.Append(StressCheck(input, combination, glass, stresses, pane)).ToArray();
            if (serviceability)
                output.DisplacementsSLS = output.DisplacementsSLS.Append(DeflectionCheck(combination, glass[0], deflectionLimit, displacements[0][0], pane)).ToArray();
        }
        return output;
    }

    static double Stiffness(GlassLayer layer)
    {
        var material = (GlassMaterial)layer.LayerMaterial;
        return material.ElasticModulus * Math.Pow(layer.Thickness, 3) / (12 * (1 - material.Ni * material.Ni));
    }

    /// <summary>Pressure normal to the pane (N/mm², + along the normal) that the load gives, spread over the whole pane.</summary>
    static double Pressure(Load load, Pane pane, List<GlassLayer> layers) => load switch
    {
        UniformNormalAreaLoad l => l.Pressure,
        NormalAreaLoad l => l.Pressure * pane.Fraction(l.Shape),
        AreaLoad l => (l.P1 * pane.Normal.X + l.P2 * pane.Normal.Y + l.P3 * pane.Normal.Z) * pane.Fraction(l.Shape),
        // density as the plug-in sends it, kg/m³ · 1e-6: (kg/m³ · 1e-6) · mm · mm/s² = 1e-6 N/mm²
        GravityLoad l => layers.Where(g => !g.IsAirChamber).Sum(g => (g.LayerMaterial?.Density ?? 0) * g.Thickness) * l.Acceleration * 1e-6 * pane.Cosine(l.GravityVersor),
        ProjectedLoad l => l.P * pane.Cosine(l.GravityVersor) * Math.Abs(pane.Cosine(l.GravityVersor)),
        _ => 0 // climatic loads: left out by the stand-in
    };

    static GlassPackagesStressesResult StressCheck(GlassAnalysisInput input, GlassCombination combination, int[] glass, ResultStressF[][][] stresses, Pane pane)
    {
        var duration = combination.Coefficients.Where(c => c.Coefficient != 0 && c.LoadCase?.LoadDuration > 0).Select(c => c.LoadCase.LoadDuration).DefaultIfEmpty(3).Min();
        var worst = new GlassPackagesStressesResult.Details { Wr = -1 };
        for (var k = 0; k < glass.Length; k++)
        {
            var resistance = Resistance((GlassMaterial)input.Stratigraphy[glass[k]].LayerMaterial, input.Standard, duration);
            for (var side = 0; side < 2; side++)
                for (var j = 0; j < pane.Count; j++)
                {
                    var stress = Math.Max(0, stresses[k][side][j].S11); // the largest tension
                    if (stress / resistance > worst.Wr)
                        worst = new() { Layer = glass[k], MaxStress = (float)stress, Resistance = (float)resistance, Wr = (float)(stress / resistance), OnBoundary = pane.OnBoundary(j), Side = (Side)side, Position = pane.Position(j) };
                }
        }
        return new GlassPackagesStressesResult { Combination = combination.Guid, MaxWorkingRatioDetails = worst };
    }

    static GlassPackagesDisplacementsResult DeflectionCheck(GlassCombination combination, int layer, double limit, ResultDisplacementF[] displacements, Pane pane)
    {
        var worst = new GlassPackagesDisplacementsResult.Details { Layer = layer, AllowableDisplacement = (float)limit, Wr = -1 };
        for (var j = 0; j < pane.Count; j++)
        {
            var d = Math.Sqrt(displacements[j].D1 * displacements[j].D1 + displacements[j].D2 * displacements[j].D2 + displacements[j].D3 * displacements[j].D3);
            if (d / limit > worst.Wr)
                (worst.MaxDisplacement, worst.Wr, worst.Position) = ((float)d, (float)(d / limit), pane.Position(j));
        }
        return new GlassPackagesDisplacementsResult { Combination = combination.Guid, MaxWorkingRatioDetails = worst };
    }

    /// <summary>Design strength (MPa). EN 16612: k_mod f_g;k / γ_M;A + k_v (f_b;k - f_g;k) / γ_M;v, k_mod = 0.663 t^(-1/16)
    /// (t in hours, 0.25..1). ASTM E1300: 23.3 / 46.6 / 93.1 MPa (annealed / heat strengthened / fully tempered, 3 s,
    /// 8/1000) · (P_b / 0.008)^(1/7) · (3 s / t)^(1/16).</summary>
    static double Resistance(GlassMaterial material, Standard standard, double duration)
    {
        if (material is GlassMaterialAstm astm)
        {
            var allowable = astm.PrestressType switch { GlassMaterialAstm.PrestressTypes.HeatStrengthened => 46.6, GlassMaterialAstm.PrestressTypes.FullyTempered => 93.1, _ => 23.3 };
            return allowable * Math.Pow(astm.ProbabilityOfBreakage > 0 ? astm.ProbabilityOfBreakage / 0.008 : 1, 1 / 7.0) * Math.Min(1, Math.Pow(3 / duration, 1 / 16.0));
        }
        var en = material as GlassMaterialEn16612 ?? throw new ModelException($"Glass material {material.Name} has no strength.");
        var (gammaA, gammaV) = standard is StandardEN16612 s && s.GammaMA > 0 && s.GammaMv > 0 ? (s.GammaMA, s.GammaMv) : (1.8, 1.2);
        var kmod = Math.Max(0.25, Math.Min(1, 0.663 * Math.Pow(duration / 3600, -1 / 16.0)));
        var fbk = en.PrestressType switch { GlassMaterialEn16612.PrestressTypes.Thermally => 120, GlassMaterialEn16612.PrestressTypes.Heat => 70, GlassMaterialEn16612.PrestressTypes.Chemically => 150, _ => en.CharacteristicStrength };
        var kv = en.ManufactoringProcess == GlassMaterialEn16612.ManufactoringProcesses.Vertical ? 0.6 : 1;
        return kmod * en.CharacteristicStrength / gammaA + kv * (fbk - en.CharacteristicStrength) / gammaV;
    }

    /// <summary>The mesh's plane and its smallest bounding rectangle (sides a, b in mm) over the boundary edges' directions.</summary>
    sealed class Pane
    {
        readonly Mesh _mesh;
        readonly double[] _x, _y; // node coordinates in the rectangle, mm
        readonly Vector3d _e1, _e2;
        readonly double _area; // m²

        public Pane(Mesh mesh)
        {
            _mesh = mesh;
            var normal = new Vector3d();
            foreach (var face in mesh.Faces)
            {
                var a = AreaVector(face.Nodes.Select(n => mesh.Vertices[n].Position).ToList());
                normal = new Vector3d(normal.X + a.X, normal.Y + a.Y, normal.Z + a.Z);
                _area += Length(a);
            }
            if (!normal.Unitize()) throw new ModelException("The mesh has no area.");
            Normal = normal;

            var origin = mesh.Vertices[0].Position;
            var u = Math.Abs(normal.Z) < 0.9 ? new Vector3d(0, 0, 1) ^ normal : new Vector3d(1, 0, 0) ^ normal;
            u.Unitize();
            var v = normal ^ u;
            var points = mesh.Vertices.Select(p => (X: Dot(Minus(p.Position, origin), u), Y: Dot(Minus(p.Position, origin), v))).ToArray();
            var angles = mesh.Edges.Where(e => OnBoundary(e.A) && OnBoundary(e.B))
                .Select(e => Math.Round(Math.Atan2(points[e.B].Y - points[e.A].Y, points[e.B].X - points[e.A].X) % (Math.PI / 2), 3)).Append(0).Distinct();
            var best = angles.Select(angle => (angle, box: Box(points, angle))).OrderBy(t => (t.box.MaxX - t.box.MinX) * (t.box.MaxY - t.box.MinY)).First();
            var (cos, sin, box) = (Math.Cos(best.angle), Math.Sin(best.angle), best.box);
            _e1 = new Vector3d(cos * u.X + sin * v.X, cos * u.Y + sin * v.Y, cos * u.Z + sin * v.Z);
            _e2 = Normal ^ _e1;
            A = (box.MaxX - box.MinX) * 1000;
            B = (box.MaxY - box.MinY) * 1000;
            if (A <= 0 || B <= 0) throw new ModelException("The mesh has no area.");
            _x = points.Select(p => (p.X * cos + p.Y * sin - box.MinX) * 1000).ToArray();
            _y = points.Select(p => (-p.X * sin + p.Y * cos - box.MinY) * 1000).ToArray();
        }

        public Vector3d Normal { get; }
        public double A { get; }
        public double B { get; }
        public int Count => _mesh.Vertices.Count;

        public bool OnBoundary(int node) => _mesh.Vertices[node].Mark == Mark.BoundaryNode;

        public Point3d Position(int node) => _mesh.Vertices[node].Position;

        /// <summary>w (mm) and its second derivatives (1/mm) at a node for the amplitude of the first Navier term.</summary>
        public (double W, double Wxx, double Wyy, double Wxy) Deflection(int node, double amplitude)
        {
            double px = Math.PI / A, py = Math.PI / B, sx = Math.Sin(px * _x[node]), sy = Math.Sin(py * _y[node]);
            var w = amplitude * sx * sy;
            return (w, -px * px * w, -py * py * w, amplitude * px * py * Math.Cos(px * _x[node]) * Math.Cos(py * _y[node]));
        }

        /// <summary>The plane stress (σx, σy along the rectangle's sides, τxy) in global components.</summary>
        public ResultStressF Global(double sx, double sy, double txy)
        {
            double[] e1 = { _e1.X, _e1.Y, _e1.Z }, e2 = { _e2.X, _e2.Y, _e2.Z };
            float S(int i, int j) => (float)(sx * e1[i] * e1[j] + sy * e2[i] * e2[j] + txy * (e1[i] * e2[j] + e2[i] * e1[j]));
            return new ResultStressF { Sxx = S(0, 0), Syy = S(1, 1), Szz = S(2, 2), Sxy = S(0, 1), Syz = S(1, 2), Sxz = S(0, 2) };
        }

        /// <summary>Loaded share of the pane: the shape's area (less its holes) in the pane's plane over the pane's area.</summary>
        public double Fraction(Shape shape)
        {
            if (shape?.Fill == null) return 1;
            double Area(Polygon3d p) => Math.Abs(Dot(AreaVector(p.Points), Normal));
            return Math.Min(1, Math.Max(0, Area(shape.Fill) - (shape.Holes ?? new()).Sum(Area)) / _area);
        }

        public double Cosine(Vector3d direction) => direction.Unitize() ? Dot(direction, Normal) : 0;

        static (double MinX, double MaxX, double MinY, double MaxY) Box((double X, double Y)[] points, double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            var x = points.Select(p => p.X * cos + p.Y * sin).ToArray();
            var y = points.Select(p => -p.X * sin + p.Y * cos).ToArray();
            return (x.Min(), x.Max(), y.Min(), y.Max());
        }

        /// <summary>Half the sum of p_i x p_i+1: normal times area of a closed polygon.</summary>
        static Vector3d AreaVector(List<Point3d> p)
        {
            var sum = new Vector3d();
            for (var i = 0; i < p.Count; i++)
            {
                var c = (Vector3d)p[i] ^ p[(i + 1) % p.Count];
                sum = new Vector3d(sum.X + c.X / 2, sum.Y + c.Y / 2, sum.Z + c.Z / 2);
            }
            return sum;
        }

        static Vector3d Minus(Point3d a, Point3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        static double Length(Vector3d a) => Math.Sqrt(Dot(a, a));
    }
}
