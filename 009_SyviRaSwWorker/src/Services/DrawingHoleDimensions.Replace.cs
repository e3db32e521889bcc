using Microsoft.Extensions.Logging;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SyviRa.SwWorker.Services;

internal static partial class DrawingHoleDimensions
{
    /// <summary>
    /// In every drawing view that shows the rows' holes, deletes the dimensions attached to those
    /// holes and dimensions each row anew: a chain from the outline before the first hole through
    /// every hole to the outline past the last one, on a line beside the row, and beyond it the
    /// outline side the chain ends at. With anchorToModel each row also gets its distance across to
    /// the outline. Returns how many dimensions were added.
    /// </summary>
    internal static int Replace(
        ModelDoc2 drawDoc, SldWorks app, IReadOnlyList<HoleRow> rows, bool anchorToModel, ILogger logger)
    {
        var drawing = (DrawingDoc)drawDoc;
        var math = (MathUtility)app.GetMathUtility();
        var current = ((Sheet)drawing.GetCurrentSheet()).GetName();
        var sheets = (string[])drawing.GetSheetNames();
        var added = 0;
        foreach (var name in sheets)
        {
            if (sheets.Length > 1 && !drawing.ActivateSheet(name))
            {
                throw new InvalidOperationException($"Cannot activate sheet {name}.");
            }

            for (var view = (View)((View)drawing.GetFirstView()).GetNextView(); view is not null; view = (View)view.GetNextView())
            {
                var shown = rows
                    .Select(row => (Row: row, Edges: HoleEdges(view, row)))
                    .Where(s => s.Edges is not null)
                    .ToList();
                if (shown.Count == 0)
                {
                    continue;
                }

                DeleteHoleDimensions(drawDoc, view, shown.Select(s => s.Row).ToList());
                var segments = Segments(view);
                foreach (var (row, edges) in shown)
                {
                    added += DimensionRow(drawDoc, view, math, row, edges!, shown.Select(s => s.Row).ToList(), segments, anchorToModel, logger);
                }
            }
        }

        if (sheets.Length > 1 && !drawing.ActivateSheet(current))
        {
            throw new InvalidOperationException($"Cannot activate sheet {current}.");
        }

        return added;
    }

    private static int DimensionRow(
        ModelDoc2 drawDoc, View view, MathUtility math, HoleRow row, Edge[] edges, List<HoleRow> shown,
        List<ViewSegment> segments, bool anchorToModel, ILogger logger)
    {
        // The row runs along its largest direction component, the holes' axis along its own, and the
        // chain's offset goes along the remaining coordinate.
        var coordinate = Dominant(row.Direction);
        var depth = Dominant(row.Axis);
        var transverse = 3 - coordinate - depth;
        if (coordinate == depth || segments.Count == 0)
        {
            logger.LogWarning("GenerateDrawing: {View} shows the holes end on; they are not dimensioned", view.Name);
            return 0;
        }

        var direction = Math.Sign(row.Direction[coordinate]);
        var chain = PlanChain(segments, row.Centers[0], row.Centers[^1], coordinate, transverse, direction);
        if (chain is null)
        {
            logger.LogWarning("GenerateDrawing: {View} shows no outline past the last hole; the row is not dimensioned", view.Name);
            return 0;
        }

        var low = segments.Min(s => Math.Min(s.Start[transverse], s.End[transverse]));
        var high = segments.Max(s => Math.Max(s.Start[transverse], s.End[transverse]));
        var across = row.Centers[0][transverse];
        var far = across - low <= high - across ? -1 : 1;
        var line = RowLine(across, shown.Select(r => r.Centers[0][transverse]), low, high, far, OuterLineGap);
        var (side, beyond) = ChainSide(line, low, high, across);
        var outer = (side < 0 ? low : high) + side * (beyond + OuterLineGap);

        int Add(object first, object? second, double along, double at)
        {
            var point = (double[])row.Centers[0].Clone();
            point[coordinate] = along;
            point[transverse] = at;
            return AddDimension(drawDoc, view, math, first, second, point);
        }

        var points = new List<(object Entity, double At)>();
        if (chain.Start is { } start)
        {
            points.Add(start);
        }

        points.AddRange(edges.Select((edge, i) => ((object)edge, row.Centers[i][coordinate])));
        points.Add(chain.End);
        var count = 0;
        for (var i = 1; i < points.Count; i++)
        {
            count += Add(points[i - 1].Entity, points[i].Entity, (points[i - 1].At + points[i].At) / 2, line);
        }

        if (chain.Tip is { } tip)
        {
            count += Add(chain.End.Entity, tip.Entity, (chain.End.At + tip.At) / 2, line);
        }

        if (chain.Edge is { } endSide)
        {
            count += Add(endSide.Entity, null, (endSide.From + endSide.To) / 2, outer);
        }

        if (anchorToModel && EdgeAlong(segments, far < 0 ? low : high, coordinate, transverse) is { } outline)
        {
            // The row's height: from its first hole across to the outline side nearest to it.
            var before = row.Centers[0][coordinate] - direction * OuterLineGap;
            count += Add(edges[0], outline, before, (across + (far < 0 ? low : high)) / 2);
        }

        return count;
    }

    /// <summary>Selects the entities through the view and adds a dimension with its text at a model point.</summary>
    private static int AddDimension(ModelDoc2 drawDoc, View view, MathUtility math, object first, object? second, double[] textAt)
    {
        drawDoc.ClearSelection2(true);
        if (!view.SelectEntity(first, false) || (second is not null && !view.SelectEntity(second, true)))
        {
            throw new InvalidOperationException($"Cannot select the hole geometry in {view.Name}.");
        }

        var sheet = (math.CreatePoint(textAt) as MathPoint)?.MultiplyTransform(view.ModelToViewTransform) is MathPoint mapped
                    && mapped.ArrayData is double[] coordinates
            ? coordinates
            : throw new InvalidOperationException($"Cannot place a dimension in {view.Name}.");
        var dimension = drawDoc.AddDimension2(sheet[0], sheet[1], 0);
        drawDoc.ClearSelection2(true);
        return dimension is null
            ? throw new InvalidOperationException($"Cannot dimension the holes in {view.Name}.")
            : 1;
    }

    /// <summary>Deletes the view's dimensions attached to any of the rows' holes.</summary>
    private static void DeleteHoleDimensions(ModelDoc2 drawDoc, View view, List<HoleRow> rows)
    {
        drawDoc.ClearSelection2(true);
        var any = false;
        foreach (Annotation annotation in (object[])view.GetAnnotations() ?? [])
        {
            if (annotation.GetSpecificAnnotation() is DisplayDimension
                && ((object[])annotation.GetAttachedEntities3() ?? []).Any(entity =>
                    rows.Any(row => Enumerable.Range(0, row.Centers.Length).Any(i => IsHoleEdge(entity, row, i)))))
            {
                any |= annotation.Select3(true, null);
            }
        }

        if (any)
        {
            drawDoc.Extension.DeleteSelection2(0);
        }

        drawDoc.ClearSelection2(true);
    }

    /// <summary>The view's visible edges that have end points, straight ones marked as lines.</summary>
    private static List<ViewSegment> Segments(View view)
    {
        var segments = new List<ViewSegment>();
        foreach (var entity in (object[]?)view.GetVisibleEntities2(null, (int)swViewEntityType_e.swViewEntityType_Edge) ?? [])
        {
            if (entity is Edge edge && edge.GetStartVertex() is Vertex start && edge.GetEndVertex() is Vertex end)
            {
                segments.Add(new ViewSegment(edge, start, (double[])start.GetPoint(), end, (double[])end.GetPoint(),
                    edge.GetCurve() is Curve curve && curve.IsLine()));
            }
        }

        return segments;
    }

    private static int Dominant(double[] vector) =>
        Enumerable.Range(0, 3).MaxBy(i => Math.Abs(vector[i]));
}
