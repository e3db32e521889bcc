using Microsoft.Extensions.Logging;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Dimensions the generated holes in a drawing's views: the spacing between
/// the holes and their distances to the view outline.
/// </summary>
internal static partial class DrawingHoleDimensions
{
    private const double Tolerance = 1e-06;
    private const double OuterLineGap = 0.01;
    internal static int Replace(
        ModelDoc2 drawDoc, SldWorks app, HoleRow row, ILogger logger) =>
        Replace(drawDoc, app, new[] { row }, anchorToModel: false, logger);

    /// <summary>
    /// On which side of a view outline a line lies, and how far beyond the
    /// outline it lies; a line within the outline gets the outer line gap.
    /// </summary>
    internal static (int Side, double MaxBeyond) ChainSide(
        double line, double low, double high, double firstRow) =>
        line < low - Tolerance
            ? (-1, low - line)
            : line > high + Tolerance
                ? (1, line - high)
                : (line < firstRow ? -1 : 1, OuterLineGap);

    /// <summary>
    /// The line of a row's holes: midway to its nearest other row when it has
    /// one, otherwise at the view outline.
    /// </summary>
    internal static double RowLine(
        double row, IEnumerable<double> rows, double low, double high, int far,
        double offset)
    {
        // Only rows on the far side count, nearest first. For example, row 2 among rows {2, 5, 8}
        // with far 1 gives a line at 3.5.
        var others = rows
            .Where(other => far * (other - row) > Tolerance)
            .OrderBy(other => Math.Abs(other - row))
            .ToArray();
        // With no row beyond, the line sits past the outline: far -1, low 0 and offset 0.01 give
        // -0.01.
        return others.Length == 0
            ? (far > 0 ? high : low) + far * offset
            : (row + others[0]) / 2;
    }

    /// <summary>The outline segment along a coordinate near a position across it.</summary>
    internal static object? EdgeAlong(
        IEnumerable<ViewSegment> segments, double position, int coordinate,
        int transverse) =>
        segments
            .Where(s => s.IsLine
                && Math.Abs(s.Start[transverse] - position) <= Tolerance
                && Math.Abs(s.End[transverse] - position) <= Tolerance)
            .OrderByDescending(s => Math.Abs(s.End[coordinate] - s.Start[coordinate]))
            .Select(s => s.Edge)
            .FirstOrDefault();

    /// <summary>
    /// The outline points the hole dimensions measure to. When the outline has
    /// a side along the direction that starts at the point before the first
    /// hole and ends past the last hole, and the far end was not taken from a
    /// side, the chain ends at that side; the far end is then kept as a tip
    /// when it lies beyond it.
    /// </summary>
    internal static HoleChain? PlanChain(
        IReadOnlyList<ViewSegment> segments, double[] firstHole, double[] lastHole,
        int coordinate, int transverse, int direction)
    {
        var end = OuterEnd(segments, lastHole, coordinate, transverse, direction);
        if (end == null)
        {
            return null;
        }

        // The start is searched in the opposite direction from the first hole; a null start still
        // allows a chain.
        var start = OuterEnd(segments, firstHole, coordinate, transverse, -direction);
        (object Edge, object Vertex, double From, double To)? side = null;
        if (start != null)
        {
            foreach (var segment in segments)
            {
                if (!segment.IsLine
                    || Math.Abs(segment.Start[transverse] - segment.End[transverse])
                    > Tolerance)
                {
                    continue;
                }

                // The vertex taken is the end lying in the chain direction, so reversed segments
                // are handled the same way.
                var forward = direction * (segment.End[coordinate] - segment.Start[coordinate]) > 0;
                var (near, far, vertex) = forward
                    ? (segment.Start[coordinate], segment.End[coordinate], segment.EndVertex)
                    : (segment.End[coordinate], segment.Start[coordinate], segment.StartVertex);
                // The side must start where the chain's first outline point lies and must reach
                // past the last hole.
                if (Math.Abs(near - start.Value.At) > Tolerance
                    || direction * (far - lastHole[coordinate]) <= Tolerance)
                {
                    continue;
                }

                // The side tuple stores the far end in To. Among qualifying sides, the one whose
                // far end is nearest is kept.
                if (side == null || direction * (side.Value.To - far) > Tolerance)
                {
                    side = (segment.Edge, vertex, near, far);
                }
            }
        }

        // When the end came from a side across the hole, or there is no matching side, the outer
        // end itself ends the chain.
        if (end.Value.Swung || side == null)
        {
            return new HoleChain(
                start == null ? null : (start.Value.Vertex, start.Value.At),
                (end.Value.Vertex, end.Value.At),
                side == null ? null : (side.Value.Edge, side.Value.From, side.Value.To),
                null);
        }

        return new HoleChain(
            start == null ? null : (start.Value.Vertex, start.Value.At),
            (side.Value.Vertex, side.Value.To),
            (side.Value.Edge, side.Value.From, side.Value.To),
            direction * (end.Value.At - side.Value.To) > Tolerance
                ? (end.Value.Vertex, end.Value.At)
                : null);
    }

    /// <summary>
    /// The outline point farthest past the last hole along the direction, and
    /// whether it was taken from a side across the hole's transverse position
    /// that lies just as far out, in which case that side's edge stands in for
    /// the point.
    /// </summary>
    internal static (object Vertex, double At, bool Swung)? OuterEnd(
        IEnumerable<ViewSegment> segments, double[] lastHole,
        int coordinate, int transverse, int direction)
    {
        bool Beyond(double position, double reference) =>
            direction * (position - reference) > Tolerance;

        (object Vertex, double At)? farthest = null, side = null;
        foreach (var segment in segments)
        {
            (object Vertex, double[] Point)[] ends =
            {
                (segment.StartVertex, segment.Start),
                (segment.EndVertex, segment.End)
            };
            foreach (var end in ends)
            {
                // Points level with the last hole, within the tolerance, are not beyond it.
                if (!Beyond(end.Point[coordinate], lastHole[coordinate]))
                {
                    continue;
                }

                if (farthest == null || Beyond(end.Point[coordinate], farthest.Value.At))
                {
                    farthest = (end.Vertex, end.Point[coordinate]);
                }
            }

            var (first, last) = (segment.Start, segment.End);
            // This keeps only straight sides perpendicular to the direction whose transverse span
            // covers the hole and which lie past it.
            if (!segment.IsLine
                || Math.Abs(first[coordinate] - last[coordinate]) > Tolerance
                || Math.Abs(first[transverse] - last[transverse]) < Tolerance
                || lastHole[transverse] < Math.Min(first[transverse], last[transverse]) - Tolerance
                || lastHole[transverse] > Math.Max(first[transverse], last[transverse]) + Tolerance
                || !Beyond(first[coordinate], lastHole[coordinate]))
            {
                continue;
            }

            if (side == null || Beyond(first[coordinate], side.Value.At))
            {
                side = (segment.Edge, first[coordinate]);
            }
        }

        // A side wins only when it is exactly as far out as the farthest point; its edge then
        // stands in for the vertex.
        return farthest == null
            ? null
            : side != null && Math.Abs(side.Value.At - farthest.Value.At) <= Tolerance
                ? (side.Value.Vertex, side.Value.At, true)
                : (farthest.Value.Vertex, farthest.Value.At, false);
    }

    /// <summary>
    /// The visible circular edge of each generated hole: a circle whose axis
    /// is parallel to the row's axis and whose centre lies on the axis line
    /// through the hole's centre. Null when the view shows none of the holes.
    /// </summary>
    private static Edge[]? HoleEdges(View view, HoleRow row)
    {
        // One slot per hole centre, so the result lines up index for index with row.Centers.
        var edges = new Edge[row.Centers.Length];
        foreach (var entity in (object[]?)view.GetVisibleEntities2(null, (int)swViewEntityType_e.swViewEntityType_Edge)
                               ?? Array.Empty<object>())
        {
            if (entity is not Edge edge
                || edge.GetCurve() is not Curve curve
                || !curve.IsCircle())
            {
                continue;
            }

            var parameters = (double[])curve.CircleParams;
            // CircleParams holds the centre in 0..2 and the axis in 3..5; only circles whose axis
            // runs along the row's axis can be hole outlines.
            if (!Parallel(parameters[3..6], row.Axis))
            {
                continue;
            }

            for (var i = 0; i < row.Centers.Length; i++)
            {
                var offset = new[]
                {
                    parameters[0] - row.Centers[i][0],
                    parameters[1] - row.Centers[i][1],
                    parameters[2] - row.Centers[i][2]
                };
                // The first matching edge is kept for each hole. An offset of zero also counts as
                // parallel, so a circle centred exactly on the hole centre matches.
                if (edges[i] == null && Parallel(offset, row.Axis))
                {
                    edges[i] = edge;
                }
            }
        }

        if (edges.All(e => e == null))
        {
            return null;
        }

        // A partial set cannot be chained, so it is an error rather than a null, which would mean
        // the view has no holes.
        if (edges.Any(e => e == null))
        {
            throw new InvalidOperationException(
                $"{view.Name} shows only some of the generated holes; cannot dimension their spacing.");
        }

        return edges;
    }

    private static bool Parallel(double[] a, double[] b)
    {
        var cross = new[]
        {
            a[1] * b[2] - a[2] * b[1],
            a[2] * b[0] - a[0] * b[2],
            a[0] * b[1] - a[1] * b[0]
        };
        var length = Math.Sqrt(cross.Sum(c => c * c));
        // The cross product grows with the length of a, so the tolerance scales with that length
        // but never drops below 1e-6.
        return length < Tolerance * Math.Max(1, Math.Sqrt(a.Sum(c => c * c)));
    }

    internal static bool IsCircularEdge(object? entity) =>
        entity is Edge edge && edge.GetCurve() is Curve curve && curve.IsCircle();

    /// <summary>
    /// Whether an annotation entity attaches to the hole at <paramref name="index"/>:
    /// a circle parallel to the hole's axis, centred on the axis line through
    /// the hole's centre.
    /// </summary>
    internal static bool IsHoleEdge(object? entity, HoleRow holes, int index)
    {
        if (!IsCircularEdge(entity))
        {
            return false;
        }

        var edge = (Edge)entity!;
        var parameters = (double[])((Curve)edge.GetCurve()).CircleParams;
        return Parallel(parameters[3..6], holes.Axis)
            && Parallel(
                parameters.Take(3).Zip(holes.Centers[index], (p, c) => p - c).ToArray(),
                holes.Axis);
    }
}
