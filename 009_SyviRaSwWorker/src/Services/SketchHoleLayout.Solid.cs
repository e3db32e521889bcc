using SolidWorks.Interop.sldworks;

namespace SyviRa.SwWorker.Services;

internal sealed partial class SketchHoleLayout
{
    /// <summary>
    /// The holes a feature cut, read from its cylindrical faces whose axis stands square to the first
    /// row's position sketch ("1er taladro"): Model is where the axis meets that sketch's plane, in the
    /// sketch's coordinates (Z = 0); Diameter is the cylinder's; Depth is how far below the plane its
    /// farthest circular edge lies. A hole with a counterbore gives one entry per cylinder.
    /// </summary>
    internal static List<(double[] Model, double Diameter, double Depth)> HolesOf(PartDoc part, SldWorks app, string featureName)
    {
        var feature = part.FeatureByName(featureName) as Feature
            ?? throw new InvalidOperationException($"The hole feature '{featureName}' is missing.");
        var sketch = (part.FeatureByName("1er taladro") as Feature)?.GetSpecificFeature2() as Sketch
            ?? throw new InvalidOperationException("The hole position sketch '1er taladro' is missing.");
        var math = (MathUtility)app.GetMathUtility();
        var transform = sketch.ModelToSketchTransform;
        double[] ToSketch(double[] point) =>
            (math.CreatePoint(point) as MathPoint)?.MultiplyTransform(transform) is MathPoint mapped
            && mapped.ArrayData is double[] coordinates
                ? coordinates
                : throw new InvalidOperationException("Cannot map the hole into the position sketch.");

        var holes = new List<(double[] Model, double Diameter, double Depth)>();
        foreach (Face2 face in (object[])feature.GetFaces() ?? [])
        {
            if (face.GetSurface() is not Surface surface || !surface.IsCylinder())
            {
                continue;
            }

            // Origin in 0..2, axis in 3..5, radius in 6.
            var cylinder = (double[])surface.CylinderParams;
            var origin = ToSketch(cylinder[..3]);
            var tip = ToSketch([cylinder[0] + cylinder[3], cylinder[1] + cylinder[4], cylinder[2] + cylinder[5]]);
            var axis = tip.Zip(origin, (t, o) => t - o).ToArray();
            var length = Math.Sqrt(axis.Sum(a => a * a));
            if (length < 1e-12 || Math.Abs(axis[0]) > Tolerance * length || Math.Abs(axis[1]) > Tolerance * length)
            {
                continue;
            }

            var depth = ((object[])face.GetEdges() ?? [])
                .Select(edge => ((Edge)edge).GetCurve() as Curve)
                .Where(curve => curve is not null && curve.IsCircle())
                .Select(curve => Math.Abs(ToSketch(((double[])curve!.CircleParams)[..3])[2]))
                .DefaultIfEmpty(0)
                .Max();
            holes.Add(([origin[0], origin[1], 0], 2 * cylinder[6], depth));
        }

        return holes;
    }

    /// <summary>
    /// HoleRowHeights asks the drawing to dimension each hole row's distance to the outline as well;
    /// absent it is off.
    /// </summary>
    internal static bool ReadRowHeights(IReadOnlyDictionary<string, object> variables) =>
        !variables.TryGetValue(RowHeightsKey, out var raw)
            ? false
            : CaptureBinder.AsBoolean(raw) ?? throw new InvalidOperationException($"{RowHeightsKey} must be 0 or 1.");
}
