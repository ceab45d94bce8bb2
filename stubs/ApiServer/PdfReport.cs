// Stand-in for the vendor's web API: the one-page PDF report of a job and its last analysis, written by hand.
using System.Text;
using GlassHopper.Definitions.Apps;

namespace GlassHopper.Stubs;

/// <summary>
/// Builds a job's report as text lines (the job, then per combination its largest displacement,
/// stress and working ratios) and writes any lines into a one-page PDF whose five objects and
/// cross-reference table are assembled by hand.
/// </summary>
public static class PdfReport
{
    const int MaxLines = 56, MaxChars = 95;

    /// <summary>The report's text: the job, then per combination of the last analysis the maxima and the working ratios.</summary>
    public static List<string> Lines(CreateJobRequest job, string organization, string folder, GlassAnalysisInput input, GlassAnalysisOutput output)
    {
        var lines = new List<string>
        {
            $"Job: {job.Name}",
            $"Description: {job.Description ?? "-"}",
            $"Job id: {job.Id}",
            $"Organization: {organization ?? job.OrganizationId.ToString()}",
            $"Folder: {folder ?? "-"}",
            ""
        };
        if (output == null)
        {
            lines.Add("No analysis has been run for this job.");
            return lines;
        }
        lines.Add(FormattableString.Invariant($"Analysis: {input.Standard?.GetType().Name}, {output.Layers.Count} glass layer(s), {input.Mesh.Vertices.Count} nodes, {input.Combinations.Count} combination(s)"));
        foreach (var combination in input.Combinations)
        {
            var displacement = output.ResultDisplacements[combination.Guid].SelectMany(l => l.SelectMany(s => s)).Max(d => Math.Sqrt(d.D1 * d.D1 + d.D2 * d.D2 + d.D3 * d.D3));
            var stress = output.ResultStresses[combination.Guid].SelectMany(l => l.SelectMany(s => s)).Max(s => s.S11);
            lines.Add(FormattableString.Invariant($"{combination.Name}: max displacement {displacement:0.00} mm, max principal stress {stress:0.00} MPa"));
            var uls = output.StressesULS.FirstOrDefault(r => r.Combination == combination.Guid)?.MaxWorkingRatioDetails;
            var sls = output.DisplacementsSLS.FirstOrDefault(r => r.Combination == combination.Guid)?.MaxWorkingRatioDetails;
            lines.Add("    " + string.Join("; ", new[]
            {
                uls == null ? null : FormattableString.Invariant($"stress working ratio {uls.Wr:0.000} ({uls.MaxStress:0.00} of {uls.Resistance:0.00} MPa, layer {uls.Layer}, {uls.Side})"),
                sls == null ? null : FormattableString.Invariant($"deflection working ratio {sls.Wr:0.000} ({sls.MaxDisplacement:0.00} of {sls.AllowableDisplacement:0.00} mm)")
            }.Where(s => s != null).DefaultIfEmpty("no check")));
        }
        return lines;
    }

    /// <summary>A one-page A4 PDF 1.4 with a title and the lines (Helvetica, WinAnsi; longer texts are cut).</summary>
    public static byte[] Write(List<string> lines)
    {
        var text = new StringBuilder("BT /F1 16 Tf 56 780 Td (GlassHopper - glass job report) Tj /F1 10 Tf 13 TL 0 -12 Td\n");
        // Lines past the 56th are dropped, and a 120-character line becomes its first 92
        // characters plus "..." (95).
        foreach (var line in lines.Take(MaxLines))
            text.Append("T* (").Append(Escape(line.Length > MaxChars ? line.Substring(0, MaxChars - 3) + "..." : line)).Append(") Tj\n");
        text.Append("ET");
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            // Each offset is taken before its "n 0 obj" header, which is where the xref entry must
            // point.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString()); // one byte a character: the offsets hold
    }

    static string Escape(string text) =>
        new string(text.Select(c => c < ' ' ? ' ' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
}
