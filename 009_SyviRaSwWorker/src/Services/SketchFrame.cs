/*
 * Converts points between model space and a sketch's space using thirteen values: a 3x3 block, an
 * offset and a scale. FaceOf compares two frames by routing one frame's points through model space
 * into the other.
 */
namespace SyviRa.SwWorker.Services;

/// <summary>Sketch-frame mathematics.</summary>
internal sealed class SketchFrame
{
    private const double Tolerance = 1e-7;
    private readonly double[] _data;

    /// <summary>Validates the thirteen-double transform value.</summary>
    internal SketchFrame(double[] arrayData)
    {
        // A scale near zero is rejected because ToModel divides by it.
        if (arrayData.Length < 13 || arrayData.Take(13).Any(v => !double.IsFinite(v))
            || Math.Abs(arrayData[12]) < 1e-12)
            throw new InvalidOperationException("Invalid sketch transform.");
        _data = arrayData;
    }

    internal double[] ToSketch(double[] model)
    {
        var d = _data;
        double s = d[12];
        // Component i is the model point dotted with column i of the block, then scaled and
        // offset.
        return [(model[0] * d[0] + model[1] * d[3] + model[2] * d[6]) * s + d[9],
                (model[0] * d[1] + model[1] * d[4] + model[2] * d[7]) * s + d[10],
                (model[0] * d[2] + model[1] * d[5] + model[2] * d[8]) * s + d[11]];
    }

    internal double[] ToModel(double[] sketch)
    {
        var d = _data;
        double s = d[12];
        var q = new[] { (sketch[0] - d[9]) / s, (sketch[1] - d[10]) / s, (sketch[2] - d[11]) / s };
        // Removes the offset and scale, then applies the transposed block, which reverses ToSketch
        // when the block is orthonormal.
        return [q[0] * d[0] + q[1] * d[1] + q[2] * d[2],
                q[0] * d[3] + q[1] * d[4] + q[2] * d[5],
                q[0] * d[6] + q[1] * d[7] + q[2] * d[8]];
    }

    internal double[] To(SketchFrame target, double[] point) => target.ToSketch(ToModel(point));

    internal bool SameAs(SketchFrame other) =>
        _data.Length == other._data.Length
        && _data.Zip(other._data).All(p => Math.Abs(p.First - p.Second) < Tolerance);

    internal static RowFace? FaceOf(SketchFrame first, SketchFrame row, double thickness)
    {
        if (first.SameAs(row)) return RowFace.Same;
        var o = row.To(first, new double[] { 0, 0, 0 });
        var z = row.To(first, new double[] { 0, 0, 1 });
        // Opposite when the row's origin lands at z = -thickness and its unit z lands one unit
        // lower: with thickness 2, o=(x,y,-2) and z=(x,y,-3).
        return Math.Abs(o[2] + thickness) < Tolerance && Math.Abs(z[0] - o[0]) < Tolerance
            && Math.Abs(z[1] - o[1]) < Tolerance && Math.Abs(z[2] - o[2] + 1) < Tolerance
            ? RowFace.Opposite : null;
    }
}
