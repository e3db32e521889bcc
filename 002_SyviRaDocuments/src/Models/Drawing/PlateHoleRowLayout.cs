using SyviRa.Documents.Services.Drawing;

namespace SyviRa.Documents.Models.Drawing;

/// <summary>
/// Lays a plate hole-row drawing onto one sheet: a plan above a centred section, each at the
/// first standard scale that fits; then draws every entity, dimension and label.
///
/// The plan is one horizontal run: the length runs left to right, the width bottom to top.
/// Stations are measured from the left end and heights above the bottom face, as in the part.
/// The section A-A is cut across the width through the hole axis.
/// </summary>
public static class PlateHoleRowLayout
{
    // ── Text ──
    public const double TextSize = 4.9;
    public const double LabelSize = 6;
    private const double CapHeight = 3.5;        // capital height at TextSize 4.9
    private const double LabelCapHeight = 4.3;   // capital height at LabelSize 6

    // ── Dimension line geometry, in sheet millimetres ──
    private const double TextGap = 1;
    private const double FirstOffset = 10;
    private const double LevelSpacing = 9;
    private const double ExtensionGap = 1;
    private const double ExtensionOvershoot = 2;

    public const double ArrowLength = 3;
    public const double ArrowHalfWidth = 0.55;

    // ── Bevel angle dimension ──
    private const double AngleRadius = 15;
    private const double AngleLabelOffset = 6;

    // ── View spacing ──
    private const double LabelGap = 6;
    private const double ViewGap = 10;

    // ── Cutting-plane hatch ──
    private const double HatchSpacing = 2.5;
    private const int MaxHatchLines = 2000;

    // ── Budgets ──
    // Room around each view's outline for its dimensions.
    private const double PlanLeft = 24.5;
    private const double PlanRight = 3;
    private const double PlanTop = 3;
    private const double PlanBottom = 22;
    private const double SectionSide = 15.5;
    private const double SectionTop = 3;

    /// <summary>
    /// Validation runs before any scale is tried, so every problem is reported at once as one
    /// message and no layout is attempted on bad geometry.
    /// </summary>
    public static PlateHoleRowDrawing Create(PlateHoleRowGeometry g, DrawingRect area)
    {
        var problems = g.Validate();
        if (problems.Count > 0)
        {
            throw new DrawingTemplateException(string.Join(" ", problems.Select(p => $"Role {p.Key}: {p.Message}.")));
        }

        // A null fit means no standard scale fits the plan with a section under it; the message
        // names the last standard scale as the smallest tried.
        var fit = ChooseScales(g, area);
        if (fit is null)
        {
            throw new DrawingTemplateException(
                $"The plate ({DrawingNumber.Format(g.Length)} x {DrawingNumber.Format(g.Width)} mm) does not fit the sheet even at {DrawingScale.Standard[^1].Label}.");
        }

        var (plan, section) = fit.Value;
        return new Builder(g, area, plan, section).Build();
    }

    // Total occupied extent of each view at a scale: the drawn size plus every reserved
    // budget.
    private static double PlanWidth(PlateHoleRowGeometry g, double s) => g.Length * s + PlanLeft + PlanRight;
    private static double PlanHeight(PlateHoleRowGeometry g, double s) => g.Width * s + PlanTop + PlanBottom;
    private static double SectionWidth(PlateHoleRowGeometry g, double s) => g.Width * s + (2 * SectionSide);
    private static double SectionHeight(PlateHoleRowGeometry g, double s) => g.Thickness * s + SectionTop + SectionBottom(g);

    // The geometry holds the included angle; the dimension shows the angle from the axis.
    // Depth below the bottom face taken by the bevel angle dimension: the end of its
    // extension line or its text, whichever reaches lower.
    private static double BevelDimensionAngle(PlateHoleRowGeometry g) => 90 - g.BevelAngle;
    /// <summary>
    /// Without a bevel the depth is a fixed 2 mm. With one, the extension line ends at radius 17
    /// along the leg, so its depth is 17·sin(angle); the text sits at radius 21 on the bisector, so
    /// it uses half the angle. For a 45° dimension: 17·0.707 = 12.0 against 21·0.383 + 1.75 + 0.5 =
    /// 10.3, so 12.0 wins.
    /// </summary>
    private static double AngleDepth(PlateHoleRowGeometry g) => !g.HasBevel
        ? 2
        : Math.Max((AngleRadius + ExtensionOvershoot) * Math.Sin(BevelDimensionAngle(g) * Math.PI / 180),
            ((AngleRadius + AngleLabelOffset) * Math.Sin(BevelDimensionAngle(g) * Math.PI / 360)) + (CapHeight / 2) + (TextGap / 2));

    // Lowest drawn thing in the section: the A-A label under the angle mark.
    private static double SectionBottom(PlateHoleRowGeometry g) => AngleDepth(g) + LabelGap + LabelCapHeight + TextGap;

    // The plan takes the first standard scale that fits the area; the section the first at
    // or above the plan's scale that fits in the height the plan leaves.
    private static (DrawingScale Plan, DrawingScale Section)? ChooseScales(PlateHoleRowGeometry g, DrawingRect area)
    {
        // Assumes Standard runs from the largest factor down, so the first fit is the largest
        // plan.
        foreach (var plan in DrawingScale.Standard)
        {
            if (PlanWidth(g, plan.Factor) > area.Width || PlanHeight(g, plan.Factor) > area.Height)
            {
                continue;
            }

            // Everything left under the plan, less the gap between the views.
            var remaining = area.Height - PlanHeight(g, plan.Factor) - ViewGap;
            // The section is never drawn smaller than the plan, and only the height left under the
            // plan and the ViewGap counts.
            var section = DrawingScale.Standard.FirstOrDefault(s =>
                s.Factor >= plan.Factor
                && SectionWidth(g, s.Factor) <= area.Width
                && SectionHeight(g, s.Factor) <= remaining);
            if (section is not null)
            {
                return (plan, section);
            }
        }

        return null;
    }

    private sealed class Builder
    {
        private readonly PlateHoleRowGeometry _g;
        private readonly DrawingRect _area;
        private readonly DrawingScale _plan;
        private readonly DrawingScale _section;
        private readonly List<DrawingElement> _elements = new();
        private readonly List<DrawingDimension> _dimensions = new();

        public Builder(PlateHoleRowGeometry g, DrawingRect area, DrawingScale plan, DrawingScale section)
        {
            _g = g;
            _area = area;
            _plan = plan;
            _section = section;
        }

        public PlateHoleRowDrawing Build()
        {
            var s = _plan.Factor;
            var k = _section.Factor;
            var planWidth = PlateHoleRowLayout.PlanWidth(_g, s);
            var planHeight = PlateHoleRowLayout.PlanHeight(_g, s);
            var sectionWidth = PlateHoleRowLayout.SectionWidth(_g, k);
            var sectionHeight = PlateHoleRowLayout.SectionHeight(_g, k);

            // The height the two views leave splits into the gap between them and equal
            // margins above and below.
            var spare = Math.Max(0, _area.Height - planHeight - sectionHeight);
            // The gap is at least ViewGap but never more than the spare; with spare 60 it is 20,
            // leaving 20 above and 20 below.
            var gap = Math.Min(spare, Math.Max(ViewGap, spare / 3));
            var above = (spare - gap) / 2;

            // The plan is centred horizontally, but a plan wider than the area starts at the
            // area's left edge.
            var left = _area.Left + Math.Max(0, (_area.Width - planWidth) / 2);
            var top = _area.Top + above;
            var planBox = new DrawingRect(left, top, left + planWidth, top + planHeight);

            var x0 = left + PlanLeft;
            var y0 = top + PlanTop;
            var planOutline = new DrawingRect(x0, y0, x0 + (_g.Length * s), y0 + (_g.Width * s));

            // The section is centred under the plan outline, then clamped into the area; a section
            // wider than the area starts at its left edge.
            var sectionLeft = Math.Clamp(((planOutline.Left + planOutline.Right) / 2) - (sectionWidth / 2), _area.Left, Math.Max(_area.Left, _area.Right - sectionWidth));
            var sectionTop = planBox.Bottom + gap;
            var sectionArea = new DrawingRect(sectionLeft, sectionTop, sectionLeft + sectionWidth, sectionTop + sectionHeight);

            var holeCentersOnSheet = DrawPlan(planOutline, s);
            var sectionLabel = DrawSection(sectionArea, k);

            return new PlateHoleRowDrawing
            {
                PlanScale = _plan,
                SectionScale = _section,
                PlanOutline = planOutline,
                PlanArea = planBox,
                SectionArea = sectionArea,
                HoleCenters = _g.HoleCenters,
                HoleCentersOnSheet = holeCentersOnSheet,
                SectionLabel = sectionLabel,
                Dimensions = _dimensions,
                Elements = _elements,
            };
        }

        private IReadOnlyList<DrawingPoint> DrawPlan(DrawingRect outline, double s)
        {
            // Part point to sheet point: station along the length, height above the bottom face.
            DrawingPoint P(double station, double height) => new(outline.Left + (station * s), outline.Bottom - (height * s));

            _elements.Add(new DrawingPolyline(
                new[] { P(0, 0), P(_g.Length, 0), P(_g.Length, _g.Width), P(0, _g.Width) },
                DrawingStroke.Visible,
                Closed: true));

            // Hidden lines where the bevels end, one run in from each long edge.
            if (_g.HasBevel)
            {
                var run = _g.BevelRun;
                _elements.Add(new DrawingLine(P(0, run), P(_g.Length, run), DrawingStroke.Thin, DrawingLineType.Hidden));
                _elements.Add(new DrawingLine(P(0, _g.Width - run), P(_g.Length, _g.Width - run), DrawingStroke.Thin, DrawingLineType.Hidden));
            }

            // Each hole: the counterbore circle, the countersink's transition circle when there
            // is one, and the through hole as a circle or a square.
            var topRadius = _g.CounterboreDiameter / 2 * s;
            var holeCenters = _g.HoleCenters.Select(x => P(x, _g.HoleY)).ToList();
            foreach (var center in holeCenters)
            {
                _elements.Add(new DrawingCircle(center, topRadius, DrawingStroke.Visible));
                if (_g.HasCountersink)
                {
                    // HasCountersink is taken to guarantee a TransitionDiameter; without one this
                    // throws.
                    _elements.Add(new DrawingCircle(center, _g.TransitionDiameter!.Value / 2 * s, DrawingStroke.Visible));
                }

                var throughHalfWidth = _g.ThroughHalfWidth * s;
                if (_g.HasSquareHole)
                {
                    _elements.Add(new DrawingPolyline(
                        new[] { new DrawingPoint(center.X - throughHalfWidth, center.Y - throughHalfWidth), new DrawingPoint(center.X + throughHalfWidth, center.Y - throughHalfWidth), new DrawingPoint(center.X + throughHalfWidth, center.Y + throughHalfWidth), new DrawingPoint(center.X - throughHalfWidth, center.Y + throughHalfWidth) },
                        DrawingStroke.Visible,
                        Closed: true));
                }
                else
                {
                    _elements.Add(new DrawingCircle(center, throughHalfWidth, DrawingStroke.Visible));
                }

                // The cross reaches 2 mm past the counterbore circle.
                CentreMark(center, topRadius + 2);
            }

            // Below the outline: the chain of hole stations at the first level, the full
            // length at the next.
            var chainY = outline.Bottom + FirstOffset;
            var lengthY = chainY + LevelSpacing;
            // Stations 0, each hole, then the length, so the chain sums to the overall length;
            // hole centres are taken as already sorted.
            var xs = new List<double> { 0 };
            xs.AddRange(_g.HoleCenters);
            xs.Add(_g.Length);
            for (var i = 0; i + 1 < xs.Count; i++)
            {
                HorizontalDimension(P(xs[i], 0).X, P(xs[i + 1], 0).X, chainY, $"chain:{i}", xs[i + 1] - xs[i]);
            }

            HorizontalDimension(outline.Left, outline.Right, lengthY, "length", _g.Length);
            Extension(new DrawingPoint(outline.Left, outline.Bottom + ExtensionGap), new DrawingPoint(outline.Left, lengthY + ExtensionOvershoot));
            Extension(new DrawingPoint(outline.Right, outline.Bottom + ExtensionGap), new DrawingPoint(outline.Right, lengthY + ExtensionOvershoot));
            // Each hole extends from its counterbore circle down to the chain line.
            foreach (var center in holeCenters)
            {
                Extension(new DrawingPoint(center.X, center.Y + topRadius + ExtensionGap), new DrawingPoint(center.X, chainY + ExtensionOvershoot));
            }

            // Heights up the left edge: the hole row's position at the first level, the
            // width at the next.
            var chainX = outline.Left - FirstOffset;
            var widthX = chainX - LevelSpacing;
            var holeHeight = P(0, _g.HoleY).Y;
            VerticalDimension(chainX, outline.Top, holeHeight, "holeToTop", _g.Width - _g.HoleY);
            VerticalDimension(chainX, holeHeight, outline.Bottom, "holeToBottom", _g.HoleY);
            VerticalDimension(widthX, outline.Top, outline.Bottom, "width", _g.Width);
            Extension(new DrawingPoint(outline.Left - ExtensionGap, outline.Top), new DrawingPoint(widthX - ExtensionOvershoot, outline.Top));
            Extension(new DrawingPoint(outline.Left - ExtensionGap, outline.Bottom), new DrawingPoint(widthX - ExtensionOvershoot, outline.Bottom));
            // Only the first hole carries the extension for the height dimensions, so at least one
            // hole centre is required here.
            Extension(new DrawingPoint(holeCenters[0].X - topRadius - ExtensionGap, holeHeight), new DrawingPoint(chainX - ExtensionOvershoot, holeHeight));

            return holeCenters;
        }

        // The A-A section across the width through the hole axis: the two hatched halves,
        // the centre line, the end face and thickness heights, the bevel angle and the label.
        private string DrawSection(DrawingRect sectionArea, double s)
        {
            // Section point to sheet point: offset across the width, height above the bottom face.
            var left = sectionArea.Left + SectionSide;
            var top = sectionArea.Top + SectionTop;
            // Here y grows downward too: height t maps to the section's top.
            DrawingPoint P(double offset, double height) => new(left + (offset * s), top + ((_g.Thickness - height) * s));

            var run = _g.HasBevel ? _g.BevelRun : 0.0;
            var bevel = _g.HasBevel ? _g.BevelHeight : 0.0;
            var t = _g.Thickness;
            var floor = t - _g.CounterboreDepth;
            var rc = _g.CounterboreDiameter / 2;
            var rs = _g.ThroughHalfWidth;
            // Without a countersink the transition radius equals the through radius, so the step
            // at the floor collapses and Deduplicate removes it.
            var rt = _g.HasCountersink ? _g.TransitionDiameter!.Value / 2 : rs;
            var neck = floor - _g.CountersinkDepth;

            // One half of the section, from the end at `end` in to the hole: the end face up to
            // the top, the counterbore down to its floor, the countersink cone when there is
            // one, the through hole down to the bottom, and the bevel back to the end.
            IReadOnlyList<DrawingPoint> Profile(double end, double sign)
            {
                var profile = new List<(double, double)>
                {
                    (end, bevel),
                    (end, t),
                    (HoleOffset(rc), t),
                    (HoleOffset(rc), floor),
                    (HoleOffset(rt), floor),
                };
                if (_g.HasCountersink)
                {
                    profile.Add((HoleOffset(rs), neck));
                }

                profile.Add((HoleOffset(rs), 0));
                // The half closes along the bevel, stepping run inward from the end; sign is −1
                // for the left half, so it steps right.
                profile.Add((end - (sign * run), 0));
                // Zero-width steps, as with no bevel or no counterbore depth, would otherwise
                // leave repeated points in the polygon.
                return Deduplicate(profile.Select(p => P(p.Item1, p.Item2)));

                double HoleOffset(double offset) => _g.HoleY + (sign * offset);
            }

            // Left half runs from offset 0 with sign −1, right half from Width with sign 1; each
            // is hatched separately so the hole stays blank.
            foreach (var profile in new[] { Profile(0, -1), Profile(_g.Width, 1) })
            {
                _elements.Add(new DrawingPolyline(profile, DrawingStroke.Visible, Closed: true));
                Hatch(profile);
            }

            if (_g.HasCountersink)
            {
                _elements.Add(new DrawingLine(P(_g.HoleY - rt, floor), P(_g.HoleY + rt, floor), DrawingStroke.Visible, DrawingLineType.Continuous));
                _elements.Add(new DrawingLine(P(_g.HoleY - rs, neck), P(_g.HoleY + rs, neck), DrawingStroke.Visible, DrawingLineType.Continuous));
            }
            else if (_g.CounterboreDepth > 0)
            {
                _elements.Add(new DrawingLine(P(_g.HoleY - rs, floor), P(_g.HoleY + rs, floor), DrawingStroke.Visible, DrawingLineType.Continuous));
            }

            // Section centre line: the hole axis, top and bottom.
            var axisTop = P(_g.HoleY, t);
            var axisBottom = P(_g.HoleY, 0);
            _elements.Add(new DrawingLine(new DrawingPoint(axisTop.X, axisTop.Y - ExtensionOvershoot), new DrawingPoint(axisBottom.X, axisBottom.Y + ExtensionOvershoot), DrawingStroke.Thin, DrawingLineType.Center));

            // The end face height up the left edge when there is a bevel; the thickness up the
            // right edge.
            var leftEdgeX = P(0, 0).X;
            var rightEdgeX = P(_g.Width, 0).X;
            if (_g.HasBevel)
            {
                var x = leftEdgeX - FirstOffset;
                VerticalDimension(x, P(0, t).Y, P(0, bevel).Y, "endFace", t - bevel);
                Extension(new DrawingPoint(leftEdgeX - ExtensionGap, P(0, t).Y), new DrawingPoint(x - ExtensionOvershoot, P(0, t).Y));
                Extension(new DrawingPoint(leftEdgeX - ExtensionGap, P(0, bevel).Y), new DrawingPoint(x - ExtensionOvershoot, P(0, bevel).Y));
            }

            var rightX = rightEdgeX + FirstOffset;
            VerticalDimension(rightX, P(_g.Width, t).Y, P(_g.Width, 0).Y, "thickness", t);
            Extension(new DrawingPoint(rightEdgeX + ExtensionGap, P(_g.Width, t).Y), new DrawingPoint(rightX + ExtensionOvershoot, P(_g.Width, t).Y));
            // The bottom face ends where the right bevel starts; its extension runs from there.
            var endPoint = P(_g.Width - run, 0);
            Extension(new DrawingPoint(endPoint.X + ExtensionGap, endPoint.Y), new DrawingPoint(rightX + ExtensionOvershoot, endPoint.Y));

            // The bevel angle, at the left bevel's corner on the bottom face.
            if (_g.HasBevel)
            {
                // The leg length is the bottom face from the bevel's corner to the through hole,
                // in sheet millimetres.
                BevelAngleDimension(P(run, 0), (_g.HoleY - rs - run) * s);
            }

            // The scale is shown in the label only when it differs from the plan's.
            var label = _section.Factor == _plan.Factor ? "A-A" : $"A-A ({_section.Label})";
            var labelY = P(0, 0).Y + AngleDepth(_g) + LabelGap + LabelCapHeight;
            _elements.Add(new DrawingText(
                new DrawingPoint((leftEdgeX + rightEdgeX) / 2, labelY),
                label,
                LabelSize,
                DrawingTextAnchor.Middle));
            return label;
        }

        // An angle dimension at the bevel's corner: one leg along the bottom face, the other
        // along the bevel, joined by an arc with arrowheads and the angle as text.
        private void BevelAngleDimension(DrawingPoint vertex, double bottomFaceLength)
        {
            var dimensionAngle = BevelDimensionAngle(_g);
            var a = dimensionAngle * Math.PI / 180;
            DrawingPoint At(double angle, double radius) => new(vertex.X + (radius * Math.Cos(angle)), vertex.Y + (radius * Math.Sin(angle)));

            // Extension lines run past the arc along both legs.
            Extension(At(a, 1), At(a, 17));
            // 17 is AngleRadius plus ExtensionOvershoot, the reach of the angle's extension lines.
            if (bottomFaceLength < 17)
            {
                // The bottom face is shorter than the arc's reach: extend past its end.
                Extension(At(0, Math.Max(1, bottomFaceLength + 1)), At(0, 17));
            }

            // A short arc runs past both legs so the arrowheads can sit outside it.
            var loose = AngleRadius * a >= 7;
            var overshoot = loose ? 0 : 1.0 / 3;
            var from = -overshoot;
            var to = a + overshoot;
            // About one segment per 2 degrees of arc, and never fewer than 8.
            var steps = Math.Max(8, (int)Math.Ceiling((to - from) * 180 / Math.PI / 2));
            _elements.Add(new DrawingPolyline(
                Enumerable.Range(0, steps + 1).Select(i => At(from + ((to - from) * i / steps), AngleRadius)).ToList(),
                DrawingStroke.Thin,
                Closed: false));

            // Arrowheads inside the arc when it is long enough, outside pointing in otherwise.
            if (loose)
            {
                _elements.Add(new DrawingArrow(At(0, AngleRadius), -90));
                _elements.Add(new DrawingArrow(At(a, AngleRadius), dimensionAngle + 90));
            }
            else
            {
                _elements.Add(new DrawingArrow(At(0, AngleRadius), 90));
                _elements.Add(new DrawingArrow(At(a, AngleRadius), dimensionAngle - 90));
            }

            // The text sits on the bisector, outside the arc.
            var text = DrawingNumber.Format(dimensionAngle) + "°";
            _dimensions.Add(new("bevelAngle", dimensionAngle, text));
            var middle = At(a / 2, AngleRadius + AngleLabelOffset);
            _elements.Add(new DrawingText(new DrawingPoint(middle.X, middle.Y + (CapHeight / 2)), text, TextSize, DrawingTextAnchor.Middle));
        }

        // A horizontal dimension line at height y between two x positions, the text centred
        // just above. Arrowheads sit inside when the span has room; otherwise the line runs
        // past both ends with the heads turned inward.
        private void HorizontalDimension(double xa, double xb, double y, string id, double value)
        {
            var text = DrawingNumber.Format(value);
            _dimensions.Add(new(id, value, text));
            var from = Math.Min(xa, xb);
            var to = Math.Max(xa, xb);
            // The inside layout needs two arrowheads plus 1 mm: spans under 7 mm get outside
            // arrowheads.
            if (to - from >= ArrowLength + ArrowLength + 1)
            {
                _elements.Add(new DrawingLine(new DrawingPoint(from, y), new DrawingPoint(to, y), DrawingStroke.Thin, DrawingLineType.Continuous));
                _elements.Add(new DrawingArrow(new DrawingPoint(from, y), 180));
                _elements.Add(new DrawingArrow(new DrawingPoint(to, y), 0));
            }
            else
            {
                _elements.Add(new DrawingLine(new DrawingPoint(from - ArrowLength - ExtensionOvershoot, y), new DrawingPoint(to + ArrowLength + ExtensionOvershoot, y), DrawingStroke.Thin, DrawingLineType.Continuous));
                _elements.Add(new DrawingArrow(new DrawingPoint(from, y), 0));
                _elements.Add(new DrawingArrow(new DrawingPoint(to, y), 180));
            }

            _elements.Add(new DrawingText(new DrawingPoint((from + to) / 2, y - TextGap), text, TextSize, DrawingTextAnchor.Middle));
        }

        /// <summary>
        /// As HorizontalDimension but vertical: the text turns −90° and sits just left of the line.
        /// </summary>
        private void VerticalDimension(double x, double ya, double yb, string id, double value)
        {
            var text = DrawingNumber.Format(value);
            _dimensions.Add(new(id, value, text));
            var from = Math.Min(ya, yb);
            var to = Math.Max(ya, yb);
            if (to - from >= ArrowLength + ArrowLength + 1)
            {
                _elements.Add(new DrawingLine(new DrawingPoint(x, from), new DrawingPoint(x, to), DrawingStroke.Thin, DrawingLineType.Continuous));
                _elements.Add(new DrawingArrow(new DrawingPoint(x, from), -90));
                _elements.Add(new DrawingArrow(new DrawingPoint(x, to), 90));
            }
            else
            {
                _elements.Add(new DrawingLine(new DrawingPoint(x, from - ArrowLength - ExtensionOvershoot), new DrawingPoint(x, to + ArrowLength + ExtensionOvershoot), DrawingStroke.Thin, DrawingLineType.Continuous));
                _elements.Add(new DrawingArrow(new DrawingPoint(x, from), 90));
                _elements.Add(new DrawingArrow(new DrawingPoint(x, to), -90));
            }

            _elements.Add(new DrawingText(new DrawingPoint(x - TextGap, (from + to) / 2), text, TextSize, DrawingTextAnchor.Middle, RotationDegrees: -90));
        }

        // A thin extension line between two points.
        private void Extension(DrawingPoint from, DrawingPoint to) =>
            _elements.Add(new DrawingLine(from, to, DrawingStroke.Thin, DrawingLineType.Continuous));

        // A centre cross at a hole, broken about the centre when it reaches past CapHeight.
        private void CentreMark(DrawingPoint c, double reach)
        {
            // With reach over CapHeight the cross breaks into a 2 mm dash, a gap, and the outer
            // arm; a shorter reach draws one solid arm.
            var spans = reach > CapHeight
                ? new[] { (-reach, -2.0), (-1.0, 1.0), (2.0, reach) }
                : new[] { (-reach, reach) };
            foreach (var (from, to) in spans)
            {
                _elements.Add(new DrawingLine(new DrawingPoint(c.X + from, c.Y), new DrawingPoint(c.X + to, c.Y), DrawingStroke.Thin, DrawingLineType.Continuous));
                _elements.Add(new DrawingLine(new DrawingPoint(c.X, c.Y + from), new DrawingPoint(c.X, c.Y + to), DrawingStroke.Thin, DrawingLineType.Continuous));
            }
        }

        // Diagonal hatch clipped to the polygon: for each line x + y = level, the even-odd
        // crossings with the polygon's edges, a hatch segment per crossing pair.
        private void Hatch(IReadOnlyList<DrawingPoint> polygon)
        {
            var sums = polygon.Select(p => p.X + p.Y).ToList();
            // Lines x + y = c lie at 45°, so a spacing of 2.5 mm between lines is c steps of
            // 2.5·√2.
            var step = HatchSpacing * Math.Sqrt(2);
            // Levels fall at half-steps on a grid, so they rarely pass exactly through a vertex.
            var first = (Math.Floor(sums.Min() / step) * step) + (step / 2);
            // Capped at MaxHatchLines so a huge polygon cannot produce an unbounded number of
            // lines.
            var count = Math.Min(MaxHatchLines, (int)Math.Ceiling(Math.Max(0, sums.Max() - first) / step));
            for (var i = 0; i < count; i++)
            {
                var level = first + (i * step);
                var xs = new List<double>();
                for (var e = 0; e < polygon.Count; e++)
                {
                    var a = polygon[e];
                    var b = polygon[(e + 1) % polygon.Count];
                    var sa = a.X + a.Y;
                    var sb = b.X + b.Y;
                    // The half-open test counts a vertex lying on the level for one edge only,
                    // keeping crossings in pairs.
                    if ((sa <= level) != (sb <= level))
                    {
                        var t = (level - sa) / (sb - sa);
                        xs.Add(a.X + (t * (b.X - a.X)));
                    }
                }

                // Sorting by x pairs the crossings along the line, since y = level − x is fixed by
                // x.
                xs.Sort();
                for (var p = 0; p + 1 < xs.Count; p += 2)
                {
                    _elements.Add(new DrawingLine(
                        new DrawingPoint(xs[p], level - xs[p]),
                        new DrawingPoint(xs[p + 1], level - xs[p + 1]),
                        DrawingStroke.Hatch,
                        DrawingLineType.Continuous));
                }
            }
        }

        // Collapse any consecutive points that are the same.
        private static List<DrawingPoint> Deduplicate(IEnumerable<DrawingPoint> points)
        {
            var result = new List<DrawingPoint>();
            foreach (var p in points)
            {
                // Points within 1e-9 count as equal, which absorbs float noise from the scale
                // arithmetic.
                if (result.Count == 0 || Math.Abs(result[^1].X - p.X) > 1e-9 || Math.Abs(result[^1].Y - p.Y) > 1e-9)
                {
                    result.Add(p);
                }
            }

            // Close the polyline without leaving a duplicate endpoint.
            if (result.Count > 1 && Math.Abs(result[0].X - result[^1].X) < 1e-9 && Math.Abs(result[0].Y - result[^1].Y) < 1e-9)
            {
                result.RemoveAt(result.Count - 1);
            }

            return result;
        }
    }
}
