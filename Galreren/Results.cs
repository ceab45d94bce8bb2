/*
 * Generic containers for nodal displacements and symmetric stress tensors, with a float stress
 * type that derives the von Mises stress and the principal stresses and re-expresses the tensor in
 * a local coordinate system. The principal values are computed from the components again on each
 * read, with no caching.
 */
using Galreren.Geometry;

namespace Galreren.Model.Results;

/// <summary>Nodal displacement components.</summary>
public abstract class ResultDisplacement<T>
{
    public T D1 { get; set; }
    public T D2 { get; set; }
    public T D3 { get; set; }
}

public class ResultDisplacementF : ResultDisplacement<float> { }

/// <summary>Symmetric stress tensor, components in the global axes.</summary>
public abstract class ResultTensor3D<T>
{
    public T Sxx { get; set; }
    public T Syy { get; set; }
    public T Szz { get; set; }
    public T Sxy { get; set; }
    public T Syz { get; set; }
    public T Sxz { get; set; }

    /// <summary>The same tensor with components in the axes of <paramref name="cs"/>.</summary>
    public abstract ResultTensor3D<T> ToCoordinateSystem(CoordinateSystem cs);
}

/// <summary>Stresses (MPa) with the principal values S11 ≥ S22 ≥ S33 and the von Mises stress SVM.</summary>
public class ResultStressF : ResultTensor3D<float>
{
    /// <summary>
    /// Von Mises stress from the six components: uniaxial Sxx = 100 gives √(0.5·(100² + 0 + 100²))
    /// = 100.
    /// </summary>
    public float SVM => (float)Math.Sqrt(0.5 * (Sq(Sxx - Syy) + Sq(Syy - Szz) + Sq(Szz - Sxx)) + 3 * (Sq(Sxy) + Sq(Syz) + Sq(Sxz)));
    /// <summary>
    /// Each of the three properties runs the full eigenvalue computation again.
    /// </summary>
    public float S11 => (float)Principal()[0];
    public float S22 => (float)Principal()[1];
    public float S33 => (float)Principal()[2];

    public override ResultTensor3D<float> ToCoordinateSystem(CoordinateSystem cs)
    {
        // A null or global system returns this same instance rather than a copy.
        if (CoordinateSystem.IsCoordinateSystemGlobal(cs)) return this;
        double[,] s = { { Sxx, Sxy, Sxz }, { Sxy, Syy, Syz }, { Sxz, Syz, Szz } };
        var axes = new[] { cs.V1, cs.V2, cs.V3 };
        // Component (i, j) is aᵢ·S·aⱼ, the tensor projected onto the unit axes i and j of the
        // target system.
        float C(int i, int j)
        {
            double[] a = { axes[i].X, axes[i].Y, axes[i].Z }, b = { axes[j].X, axes[j].Y, axes[j].Z };
            var sum = 0.0;
            for (var k = 0; k < 3; k++)
                for (var l = 0; l < 3; l++)
                    sum += a[k] * s[k, l] * b[l];
            return (float)sum;
        }
        return new ResultStressF { Sxx = C(0, 0), Syy = C(1, 1), Szz = C(2, 2), Sxy = C(0, 1), Syz = C(1, 2), Sxz = C(0, 2) };
    }

    static double Sq(double x) => x * x;

    /// <summary>Eigenvalues of the symmetric tensor, descending (trigonometric closed form).</summary>
    double[] Principal()
    {
        double p1 = Sq(Sxy) + Sq(Syz) + Sq(Sxz), q = ((double)Sxx + Syy + Szz) / 3;
        // Without shear the tensor is diagonal, so its diagonal sorted in descending order gives
        // the eigenvalues.
        if (p1 == 0) return new[] { (double)Sxx, Syy, Szz }.OrderByDescending(x => x).ToArray();
        double p = Math.Sqrt((Sq(Sxx - q) + Sq(Syy - q) + Sq(Szz - q) + 2 * p1) / 6);
        double bxx = (Sxx - q) / p, byy = (Syy - q) / p, bzz = (Szz - q) / p, bxy = Sxy / p, byz = Syz / p, bxz = Sxz / p;
        var r = (bxx * (byy * bzz - byz * byz) - bxy * (bxy * bzz - byz * bxz) + bxz * (bxy * byz - byy * bxz)) / 2;
        // Rounding can push r slightly outside [−1, 1], so it is clamped before Acos. φ then lies
        // in [0, π/3], which keeps e1 ≥ e2 ≥ e3.
        var phi = Math.Acos(Math.Max(-1, Math.Min(1, r))) / 3;
        double e1 = q + 2 * p * Math.Cos(phi), e3 = q + 2 * p * Math.Cos(phi + 2 * Math.PI / 3);
        // The middle eigenvalue comes from the trace, since the three eigenvalues sum to 3q.
        return new[] { e1, 3 * q - e1 - e3, e3 };
    }
}
