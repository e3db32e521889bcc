using Microsoft.Extensions.Logging;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SyviRa.SwWorker.Services;

// Fits the views of a generated drawing to their sheets. For each sheet it chooses the largest
// preferred sheet scale at which the views that follow the sheet scale fit, with their annotations,
// in a free part of the sheet format. The views are then centred there. Where no scale fits, the
// sheet keeps its own scale and the views keep their original positions.
internal static partial class DrawingSheetFit
{
    // Gap kept around blocked areas and inside the format, in sheet metres.
    private const double Clearance = 0.005;

    // Estimated average glyph width as a fraction of the text height.
    private const double CharWidthPerHeight = 0.7;

    // Margin inside the sheet edge, used when the format has no lines.
    private const double SheetFallbackMargin = 0.010;

    // The preferred sheet scales, largest first.
    internal static readonly (double Part, double Sheet)[] Scales = PreferredScales();

    internal static void Apply(ModelDoc2 drawDoc, ILogger logger)
    {
        var drawing = (DrawingDoc)drawDoc;
        var current = ((Sheet)drawing.GetCurrentSheet()).GetName();
        var sheets = (string[])drawing.GetSheetNames();

        foreach (var name in sheets)
        {
            // A sheet is only activated when the drawing has several, so a single-sheet drawing is
            // fitted on whichever sheet is current.
            if (sheets.Length > 1 && !drawing.ActivateSheet(name))
            {
                throw new InvalidOperationException($"Cannot activate sheet {name}.");
            }

            // The sheet is read again after activation so that Fit works on the sheet just made
            // current.
            Fit(drawDoc, drawing, (Sheet)drawing.GetCurrentSheet(), logger);
        }

        if (sheets.Length > 1 && !drawing.ActivateSheet(current))
        {
            throw new InvalidOperationException($"Cannot activate sheet {current}.");
        }
    }

    private static void Fit(ModelDoc2 drawDoc, DrawingDoc drawing, Sheet sheet, ILogger logger)
    {
        var sheetView = (View)drawing.GetFirstView();
        var views = new List<View>();
        // The first view is the sheet view, which holds the format. The drawing views follow it in
        // the chain until GetNextView gives null.
        for (var view = (View)sheetView.GetNextView(); view is not null; view = (View)view.GetNextView())
        {
            views.Add(view);
        }

        var scaledViews = FollowSheetScale(views);
        // A sheet with no view that follows the sheet scale is left untouched, with no log entry.
        if (scaledViews.Count == 0)
        {
            return;
        }

        // Indices 2 and 3 hold the sheet's own scale, which Revert sets back. Indices 5 and 6 are
        // taken as the sheet width and height.
        var properties = (double[])sheet.GetProperties2();
        var (inside, format) = SheetFormat(sheetView, properties[5], properties[6]);

        // What a fit must keep clear of: the format's lines and annotations, and the views that do
        // not follow the sheet scale.
        var blocked = format
            .Concat(views.Except(scaledViews).Select(Extent))
            .Select(r => r.Inflate(Clearance))
            .ToList();
        var areas = FreeAreas(inside.Inflate(-Clearance), blocked);
        var layouts = scaledViews.Select(Layout.Of).ToList();
        // The primary view is the one with the largest outline at the original scale; the other
        // views are arranged relative to it.
        var primary = layouts.MaxBy(l => l.Before.Width * l.Before.Height)!;
        // This is the union of the original extents, annotations included. Free areas are ranked
        // by the distance of their centre from its centre.
        var origin = layouts.Select(l => l.Extent).Aggregate((a, b) => a.Union(b));
        var names = string.Join(", ", scaledViews.Select(v => v.Name));

        // Puts the sheet back at its own scale and the views at their original positions.
        void Revert(string reason)
        {
            // The scale is set back first and the sheet rebuilt, so that the original positions
            // and annotation anchors apply to outlines of the original size.
            SetScale(sheet, (properties[2], properties[3]));
            drawDoc.EditRebuild3();
            layouts.ForEach(l => SetPosition(l.View, l.Position));
            drawDoc.EditRebuild3();
            layouts.ForEach(l => l.Restore());
            logger.LogWarning(
                "GenerateDrawing: {Sheet}: {Views} {Reason}; kept the master scale {Scale}",
                sheet.GetName(),
                names,
                reason,
                Ratio(properties[2], properties[3]));
        }

        // Sets the scale and arranges the views around the primary one. Returns the free area
        // nearest to the views' original place that holds them all, or null where they do not fit.
        SheetRect? PlaceAt((double Part, double Sheet) scale)
        {
            SetScale(sheet, scale);
            drawDoc.EditRebuild3();
            // Annotations are put back relative to the rescaled outline before arranging, so that
            // the extents measured next include them where they belong.
            layouts.ForEach(l => l.Restore());
            Arrange(layouts, primary);
            var extents = layouts.Select(l => Extent(l.View)).ToList();

            // A scale at which views that stood apart now overlap is treated as not fitting, even
            // if the group would fit an area.
            if (Crowded(layouts, extents))
            {
                return null;
            }

            var group = extents.Aggregate((a, b) => a.Union(b));
            return areas
                .Where(a => a.Holds(group))
                .OrderBy(a => Math.Pow(a.CenterX - origin.CenterX, 2) + Math.Pow(a.CenterY - origin.CenterY, 2))
                .Cast<SheetRect?>()
                .FirstOrDefault();
        }

        // Scales run largest first, so a binary search finds the largest scale at which the views fit.
        var index = -1;
        // The search relies on fitting being monotone: if the views fit at one scale, they fit at
        // every smaller one. It takes about log2 of the number of scales in probes, each with a
        // rebuild.
        for (int low = 0, high = Scales.Length - 1; low <= high;)
        {
            var mid = (low + high) / 2;
            if (PlaceAt(Scales[mid]) is null)
            {
                low = mid + 1;
            }
            else
            {
                index = mid;
                high = mid - 1;
            }
        }

        if (index < 0)
        {
            Revert("do not fit in the free part of the sheet at any scale");
            return;
        }

        // The last probe may have left a different scale set, so the chosen scale is applied and
        // arranged again before centring.
        var area = PlaceAt(Scales[index])!.Value;
        var group = layouts.Select(l => Extent(l.View)).Aggregate((a, b) => a.Union(b));

        // The views are centred as a group in their free area.
        Move(scaledViews, area.CenterX - group.CenterX, area.CenterY - group.CenterY);
        drawDoc.EditRebuild3();

        var extents = layouts.Select(l => Extent(l.View)).ToList();
        // The result is checked again after the move and rebuild, because the rebuild can change
        // the extents. The extents may reach into the clearance band around the area, but no
        // further.
        if (Crowded(layouts, extents) || extents.Any(e => !area.Inflate(Clearance).Contains(e)))
        {
            Revert($"could not be placed at {Ratio(Scales[index].Part, Scales[index].Sheet)} in {area}");
            return;
        }

        logger.LogInformation(
            "GenerateDrawing: {Sheet}: scale {Scale} fits {Views} ({Width:0} x {Height:0} mm) centered in {Area}",
            sheet.GetName(),
            Ratio(Scales[index].Part, Scales[index].Sheet),
            names,
            group.Width * 1000,
            group.Height * 1000,
            area);
    }

    private static void SetScale(Sheet sheet, (double Part, double Sheet) scale)
    {
        // Index 4 of the sheet properties holds the first-angle projection flag, which is kept.
        var firstAngle = ((double[])sheet.GetProperties2())[4] != 0;
        if (!sheet.SetScale(scale.Part, scale.Sheet, firstAngle, false))
        {
            throw new InvalidOperationException($"Cannot set the scale of {sheet.GetName()} to {Ratio(scale.Part, scale.Sheet)}.");
        }
    }

    // Moves every view other than the primary one so that it keeps its original placement relative
    // to the primary view's extent: beside it at the same distance, or aligned with it where they
    // overlap along an axis.
    private static void Arrange(List<Layout> layouts, Layout primary)
    {
        if (layouts.Count == 1)
        {
            return;
        }

        var primaryExtent = Extent(primary.View);

        foreach (var layout in layouts.Where(l => l != primary))
        {
            var extent = Extent(layout.View);
            // Place works on extents, annotations included. The view position is then shifted by
            // the same amount the extent's lower edge moves, because a view's position is not its
            // lower edge.
            var dx = Place(layout.Extent.X0, layout.Extent.X1, primary.Extent.X0, primary.Extent.X1, primaryExtent.X0, primaryExtent.X1, extent.Width);
            var dy = Place(layout.Extent.Y0, layout.Extent.Y1, primary.Extent.Y0, primary.Extent.Y1, primaryExtent.Y0, primaryExtent.Y1, extent.Height);
            var position = (double[])layout.View.Position;
            SetPosition(layout.View, new[] { position[0] + dx - extent.X0, position[1] + dy - extent.Y0 });
        }
    }

    // Where a view's lower edge goes along one axis, from its original span and the primary view's
    // original and current spans: past either end of the primary at the original distance,
    // otherwise with its centre following the primary proportionally.
    internal static double Place(double view0, double view1, double primary0, double primary1, double now0, double now1, double size)
    {
        // Example: the view originally starts at 0.30 and the primary ends at 0.20; if the primary
        // now ends at 0.25, the view starts at 0.25 + 0.10 = 0.35.
        if (view0 >= primary1)
        {
            return now1 + (view0 - primary1);
        }

        if (view1 <= primary0)
        {
            return now0 - (primary0 - view1) - size;
        }

        // Spans that overlap the primary's span are aligned by their centre, which keeps views
        // lined up along that axis.
        return Follow((view0 + view1) / 2, primary0, primary1, now0, now1) - size / 2;
    }

    // Whether two views that did not overlap originally overlap now.
    private static bool Crowded(List<Layout> layouts, List<SheetRect> extents)
    {
        for (var i = 0; i < layouts.Count; i++)
        {
            for (var j = i + 1; j < layouts.Count; j++)
            {
                // Pairs that already overlapped in the original layout are allowed to overlap.
                if (!layouts[i].Extent.Overlaps(layouts[j].Extent) && extents[i].Overlaps(extents[j]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    // Maps a value from one span to another: outside the span by the same offset, inside it
    // proportionally, and to the middle where the original span is degenerate.
    internal static double Follow(double value, double from0, double from1, double to0, double to1)
    {
        if (value < from0)
        {
            return to0 - (from0 - value);
        }

        if (value > from1)
        {
            return to1 + (value - from1);
        }

        // Example: 0.5 in the span 0..1 maps to 3 in the span 2..4. The 1e-9 check avoids dividing
        // by a zero-width span.
        return from1 - from0 < 1e-9
            ? (to0 + to1) / 2
            : to0 + (value - from0) * (to1 - to0) / (from1 - from0);
    }

    private static SheetRect Outline(View view)
    {
        var outline = (double[])view.GetOutline();
        return SheetRect.Around(outline[0], outline[1], outline[2], outline[3]);
    }

    // The views that use the sheet scale, together with every view that follows the scale of one
    // of those, directly or in turn.
    private static List<View> FollowSheetScale(List<View> views)
    {
        var result = views.Where(v => v.UseSheetScale != 0).ToList();
        while (true)
        {
            // The loop repeats until a pass adds nothing, so chains of parent-scaled views of any
            // depth are collected. It ends because each pass takes only views not yet in the
            // result.
            var more = views
                .Except(result)
                .Where(v =>
                    v.UseParentScale &&
                    v.GetBaseView() is View parent &&
                    result.Any(r => r.Name == parent.Name))
                .ToList();
            result.AddRange(more);
            if (more.Count == 0)
            {
                return result;
            }
        }
    }

    // The area inside the sheet format's lines, and the blocks of the format: its lines and the
    // annotations of the sheet view.
    private static (SheetRect Area, List<SheetRect> Format) SheetFormat(View sheetView, double width, double height)
    {
        const short formatLinesOption = 1;

        var area = new SheetRect(0, 0, width, height);
        var format = new List<SheetRect>();

        // The sheet view's lines, twelve doubles each, scaled to sheet space.
        var lines = (double[])sheetView.GetLines4(formatLinesOption) ?? [];
        var scale = sheetView.ScaleDecimal;
        // A trailing run of fewer than twelve doubles is ignored. Doubles 6, 7 and 9, 10 are used
        // as the two end points.
        for (var i = 0; i + 12 <= lines.Length; i += 12)
        {
            format.Add(SheetRect.Around(lines[i + 6] * scale, lines[i + 7] * scale, lines[i + 9] * scale, lines[i + 10] * scale));
        }

        // With format lines present, the inside is the box around all of them. Without lines, it
        // is the sheet less a fixed margin.
        var inside = format.Count == 0
            ? area.Inflate(-SheetFallbackMargin)
            : format.Aggregate((a, b) => a.Union(b));

        // The format area is clipped to the sheet.
        inside = new SheetRect(
            Math.Max(inside.X0, 0),
            Math.Max(inside.Y0, 0),
            Math.Min(inside.X1, width),
            Math.Min(inside.Y1, height));

        return (inside, format.Concat(AnnotationBoxes(sheetView)).ToList());
    }

    private static SheetRect Extent(View view)
    {
        return AnnotationBoxes(view).Aggregate(Outline(view), (a, b) => a.Union(b));
    }

    // The boxes of each shown annotation's lines and texts, a text's estimated from its height,
    // length and angle.
    private static IEnumerable<SheetRect> AnnotationBoxes(View view)
    {
        foreach (Annotation annotation in (object[])view.GetAnnotations() ?? [])
        {
            // Hidden annotations take no space.
            if (annotation.Visible == (int)swAnnotationVisibility_e.swAnnotationHidden ||
                annotation.GetDisplayData() is not DisplayData data)
            {
                continue;
            }

            for (var i = 0; i < data.GetLineCount(); i++)
            {
                var line = (double[])data.GetLineAtIndex3(i);
                // Lines whose coordinate values are all zero carry no geometry and are skipped.
                if (!line.Skip(4).Take(6).All(c => c == 0.0))
                {
                    yield return SheetRect.Around(line[4], line[5], line[7], line[8]);
                }
            }

            for (var i = 0; i < data.GetTextCount(); i++)
            {
                var text = data.GetTextAtIndex(i) ?? "";
                if (text.Trim().Length == 0)
                {
                    continue;
                }

                var origin = (double[])data.GetTextPositionAtIndex(i);
                var height = data.GetTextHeightAtIndex(i);
                // The widest line of the text sets the width. Example: 10 characters at a height
                // of 0.0035 m give 10 × 0.7 × 0.0035 = 0.0245 m.
                var width = text.Split('\n').Max(l => l.Length) * CharWidthPerHeight * height;
                var angle = data.GetTextAngleAtIndex(i);
                var (cos, sin) = (Math.Cos(angle), Math.Sin(angle));
                // These are the corners of the text box rotated about its origin by the text
                // angle. The axis-aligned bounds of the corners become the block.
                var corners = new[]
                {
                    (origin[0], origin[1]),
                    (origin[0] + cos * width, origin[1] + sin * width),
                    (origin[0] - sin * height, origin[1] + cos * height),
                    (origin[0] + cos * width - sin * height, origin[1] + sin * width + cos * height),
                };
                yield return new SheetRect(
                    corners.Min(c => c.Item1),
                    corners.Min(c => c.Item2),
                    corners.Max(c => c.Item1),
                    corners.Max(c => c.Item2));
            }
        }
    }

    // Splits the area into columns at the edges of the blocks that overlap it, and returns the
    // vertical gaps between those blocks in every column.
    internal static List<SheetRect> FreeAreas(SheetRect area, List<SheetRect> blocked)
    {
        var overlapping = blocked.Where(b => b.Overlaps(area)).ToList();
        var xs = overlapping
            .SelectMany(b => new[] { b.X0, b.X1 })
            .Append(area.X0)
            .Append(area.X1)
            .Where(x => x >= area.X0 && x <= area.X1)
            .Distinct()
            .Order()
            .ToArray();

        var result = new List<SheetRect>();
        // Every pair of edges forms a column, not only neighbouring edges, so the areas include
        // wide ones that span several narrow columns. The number of areas grows with the square of
        // the number of edges.
        for (var i = 0; i < xs.Length; i++)
        {
            for (var j = i + 1; j < xs.Length; j++)
            {
                var column = new SheetRect(xs[i], area.Y0, xs[j], area.Y1);
                var y = area.Y0;
                // Blocks are taken from the bottom up. Keeping the highest top reached so far
                // means overlapping or nested blocks leave no false gap.
                foreach (var block in overlapping.Where(b => b.Overlaps(column)).OrderBy(b => b.Y0))
                {
                    if (block.Y0 > y)
                    {
                        result.Add(new SheetRect(xs[i], y, xs[j], block.Y0));
                    }

                    y = Math.Max(y, block.Y1);
                }

                if (area.Y1 > y)
                {
                    result.Add(new SheetRect(xs[i], y, xs[j], area.Y1));
                }
            }
        }

        return result;
    }

    // Moves every view by the same offset.
    private static void Move(List<View> views, double dx, double dy)
    {
        // All targets are computed before any view moves.
        var targets = views.Select(v => (View: v, Position: Shift((double[])v.Position, dx, dy))).ToList();
        foreach (var (view, position) in targets)
        {
            SetPosition(view, position);
        }
    }

    // Moves a view unless it already stands there, unlocking its position for the move.
    private static void SetPosition(View view, double[] target)
    {
        var position = (double[])view.Position;
        // A move within 1e-7 of the current position is skipped, which also leaves the lock state
        // alone.
        if (Math.Abs(position[0] - target[0]) < 1e-7 && Math.Abs(position[1] - target[1]) < 1e-7)
        {
            return;
        }

        // A locked view is unlocked only for the move and locked again afterwards, so the lock
        // state a view had is kept.
        var locked = view.PositionLocked;
        if (locked)
        {
            view.PositionLocked = false;
        }

        view.Position = target;

        if (locked)
        {
            view.PositionLocked = true;
        }
    }

    private static double[] Shift(double[] position, double dx, double dy)
    {
        return [position[0] + dx, position[1] + dy];
    }

    // Enlarging scales from 50:1 down to 1:1, then reducing scales down to 1:10000, ordered from
    // largest to smallest.
    private static (double Part, double Sheet)[] PreferredScales()
    {
        // Each reduction step is applied to every decade, giving 1:1.5 to 1:10000. Distinct drops
        // repeated ratios, and sorting by part over sheet puts the largest scale first.
        var reductions = new[] { 1.5, 2.0, 2.5, 3, 4, 5, 6, 8, 10 };
        return (new[] { (50d, 1d), (20, 1), (10, 1), (5, 1), (2, 1), (1, 1) })
            .Concat(new[] { 1, 10, 100, 1000 }.SelectMany(d => reductions.Select(r => (1.0, r * d))))
            .Distinct()
            .OrderByDescending(s => s.Item1 / s.Item2)
            .ToArray();
    }

    // A scale as a ratio with up to two decimals, such as "1:5".
    private static string Ratio(double numerator, double denominator) => $"{numerator:0.##}:{denominator:0.##}";
}
