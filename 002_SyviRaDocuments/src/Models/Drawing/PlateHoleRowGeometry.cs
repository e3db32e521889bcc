namespace SyviRa.Documents.Models.Drawing;

/// <summary>
/// A plate with one or more counterbored holes in a row: a drawing-only specification that
/// holds inputs only.
/// </summary>
/// <remarks>
/// <para>
/// Every dimension is in millimetres; angles are in degrees. <see cref="FirstX"/> is from the
/// near end along the length, <see cref="HoleY"/> is from the front along the width, and
/// <see cref="HoleSpacing"/> is zero for a single hole. Omitting <see cref="TransitionDiameter"/>
/// or <see cref="CountersinkAngle"/> gives every hole a plain counterbore, and a zero
/// <see cref="BevelHeight"/> or <see cref="BevelAngle"/> gives a square-edged plate. A zero or
/// omitted <see cref="SquareSide"/> means the through hole is round, sized by
/// <see cref="HoleDiameter"/>; a positive value is a square through hole centred in each counterbore.
/// </para>
/// <para>
/// Equality compares every input field; the derived values, such as the hole centres, are not
/// compared.
/// </para>
/// </remarks>
public sealed record PlateHoleRowGeometry
{
    /// <summary>The largest dimension a specification may carry, in millimetres.</summary>
    public const double MaxDimension = 100000;

    /// <summary>The most holes a specification may carry.</summary>
    public const int MaxHoleCount = 200;

    /// <summary>How long the plate is, in millimetres.</summary>
    public required double Length { get; init; }

    /// <summary>How wide the plate is, across its length, in millimetres.</summary>
    public required double Width { get; init; }

    /// <summary>How thick the plate is, in millimetres.</summary>
    public required double Thickness { get; init; }

    /// <summary>The distance from the plate's near end to the first hole's centre along the length, in millimetres.</summary>
    public required double FirstX { get; init; }

    /// <summary>How far the row of holes is from the front of the plate across its width, in millimetres.</summary>
    public required double HoleY { get; init; }

    /// <summary>The centre-to-centre distance between consecutive holes along the length, in millimetres.</summary>
    /// <remarks>
    /// That the holes fit the plate and that adjacent counterbores do not overlap is checked by
    /// <see cref="Validate"/>.
    /// </remarks>
    public required double HoleSpacing { get; init; }

    /// <summary>How many holes the row has, between 1 and <see cref="MaxHoleCount"/>.</summary>
    public required int HoleCount { get; init; }

    /// <summary>The diameter of each hole's counterbored (top) part, in millimetres.</summary>
    public required double CounterboreDiameter { get; init; }

    /// <summary>How deep each hole's counterbored part is, in millimetres.</summary>
    public required double CounterboreDepth { get; init; }

    /// <summary>How high each bevel is, in millimetres; 0 for no bevel.</summary>
    public required double BevelHeight { get; init; }

    /// <summary>The bevel's angle, in degrees; 0 for no bevel.</summary>
    public required double BevelAngle { get; init; }

    /// <summary>The side, in millimetres, of a square through hole centred in each counterbore; see <see cref="ThroughHalfWidth"/>.</summary>
    public double? SquareSide { get; init; }

    /// <summary>The diameter, in millimetres, of a round through hole centred in each counterbore; used when <see cref="SquareSide"/> gives no square hole, see <see cref="ThroughHalfWidth"/>.</summary>
    public double? HoleDiameter { get; init; }

    /// <summary>Where each hole's counterbore meets its countersink, as its diameter, in millimetres.</summary>
    /// <remarks>
    /// See <see cref="HasCountersink"/> for when it gives a countersink. Null means the counterbore is plain.
    /// </remarks>
    public double? TransitionDiameter { get; init; }

    /// <summary>The countersink's included angle, in degrees.</summary>
    public double? CountersinkAngle { get; init; }

    /// <summary>Whether the plate is bevelled.</summary>
    /// <remarks>Both <see cref="BevelHeight"/> and <see cref="BevelAngle"/> must be positive; see <see cref="Validate"/> for the angle's ceiling.</remarks>
    public bool HasBevel => BevelHeight > 0 && BevelAngle > 0 && BevelRun > 1e-9;

    /// <summary>The horizontal distance a bevel covers, computed from its height and angle, in millimetres.</summary>
    public double BevelRun => BevelHeight * Math.Tan(BevelAngle * Math.PI / 180);

    /// <summary>Whether a positive <see cref="SquareSide"/> gives the through hole a square shape, overriding <see cref="HoleDiameter"/>.</summary>
    public bool HasSquareHole => SquareSide is > 0;

    /// <summary>Half the width of the through hole: half the diameter of a round hole, or half the side of a square one.</summary>
    /// <remarks>Zero when neither <see cref="SquareSide"/> nor <see cref="HoleDiameter"/> gives a hole.</remarks>
    public double ThroughHalfWidth => HasSquareHole ? SquareSide!.Value / 2 : HoleDiameter.GetValueOrDefault() / 2;

    /// <summary>
    /// Whether each hole has a countersink: a positive <see cref="TransitionDiameter"/> that is
    /// wider than the through hole and no wider than the counterbore, and a
    /// <see cref="CountersinkAngle"/> between 0 and 180 degrees.
    /// </summary>
    public bool HasCountersink =>
        TransitionDiameter is > 0 &&
        CountersinkAngle is > 0 and < 180 &&
        TransitionDiameter.Value / 2 > ThroughHalfWidth &&
        TransitionDiameter.Value <= CounterboreDiameter;

    /// <summary>
    /// How deep the countersink runs from the transition diameter down to the through hole, in
    /// millimetres; 0 without a countersink.
    /// </summary>
    public double CountersinkDepth => HasCountersink
        ? (TransitionDiameter!.Value / 2 - ThroughHalfWidth) / Math.Tan(CountersinkAngle!.Value / 2 * Math.PI / 180) : 0;

    /// <summary>The horizontal position of each hole's centre along the length, in millimetres, from the plate's near edge.</summary>
    public IReadOnlyList<double> HoleCenters =>
        Enumerable.Range(0, Math.Max(HoleCount, 0)).Select(i => FirstX + (i * HoleSpacing)).ToList();

    /// <summary>
    /// Every reason this specification cannot be drawn, naming the offending dimension's key and
    /// a message.
    /// </summary>
    /// <remarks>
    /// Checks ranges first (no dimension is negative or too large, the hole count is in range),
    /// then how the dimensions relate to the thickness and to each other, then whether the holes
    /// fit the plate, its bevels and its thickness.
    /// </remarks>
    public IReadOnlyList<(string Key, string Message)> Validate()
    {
        var errors = new List<(string Key, string Message)>();

        // A null value means the optional field was omitted, and it is skipped. When positive is
        // true, zero is rejected; when it is false, zero is accepted as "none" (no spacing, no
        // depth, no bevel, or no hole given).
        void Dimension(string role, double? value, bool positive)
        {
            if (value is not { } number)
            {
                return;
            }

            if (!double.IsFinite(number))
            {
                errors.Add((role, "must be a finite number"));
            }
            else if (positive ? number <= 0 : number < 0)
            {
                errors.Add((role, $"must be {(positive ? "greater than 0" : "0 or more")} (got {DrawingNumber.Format(number)})"));
            }
            else if (number > MaxDimension)
            {
                errors.Add((role, $"must not exceed {DrawingNumber.Format(MaxDimension)} mm (got {DrawingNumber.Format(number)})"));
            }
        }

        void Angle(string role, double? value, double below)
        {
            // Every comparison with NaN is false, so a NaN angle fails the range test and is
            // reported too.
            if (value is { } number && !(number >= 0 && number < below))
            {
                errors.Add((role, $"must be at least 0 and below {DrawingNumber.Format(below)} degrees (got {DrawingNumber.Format(number)})"));
            }
        }

        Dimension("length", Length, positive: true);
        Dimension("width", Width, positive: true);
        Dimension("thickness", Thickness, positive: true);
        Dimension("firstX", FirstX, positive: true);
        Dimension("holeY", HoleY, positive: true);
        // A spacing of zero is allowed so that a single hole can give 0. Overlap between holes is
        // checked only when there is more than one.
        Dimension("holeSpacing", HoleSpacing, positive: false);
        Dimension("counterboreDiameter", CounterboreDiameter, positive: true);
        Dimension("counterboreDepth", CounterboreDepth, positive: false);
        Dimension("bevelHeight", BevelHeight, positive: false);
        Dimension("squareSide", SquareSide, positive: false);
        Dimension("holeDiameter", HoleDiameter, positive: false);
        Dimension("transitionDiameter", TransitionDiameter, positive: false);
        // The bevel angle must stay below 90 degrees because BevelRun uses the tangent of the
        // angle, which grows without bound as it nears 90.
        Angle("bevelAngle", BevelAngle, below: 90);
        // The countersink's included angle must stay below 180 degrees, because CountersinkDepth
        // divides by the tangent of half the angle.
        Angle("countersinkAngle", CountersinkAngle, below: 180);

        // The count is checked here, not with the dimensions, because it is an integer and the
        // Dimension helper takes doubles.
        if (HoleCount is < 1 or > MaxHoleCount)
        {
            errors.Add(("holeCount", $"must be between 1 and {MaxHoleCount} (got {HoleCount})"));
        }

        // Stop after the range checks so that the checks below never compare NaN, infinite,
        // negative or oversized values. A caller therefore sees only range errors until those are
        // cleared.
        if (errors.Count > 0)
        {
            return errors;
        }

        // A bevel as tall as the plate would leave no square edge above or below it.
        if (BevelHeight >= Thickness)
        {
            errors.Add(("bevelHeight", $"must be below the thickness (got {DrawingNumber.Format(BevelHeight)})"));
        }

        if (CounterboreDepth >= Thickness)
        {
            errors.Add(("counterboreDepth", $"must be below the thickness (got {DrawingNumber.Format(CounterboreDepth)})"));
        }

        // Only meaningful with more than one hole; a single hole has no adjacent one to overlap.
        if (HoleCount > 1 && HoleSpacing < CounterboreDiameter)
        {
            errors.Add(("holeSpacing", $"must be at least the counterbore diameter ({DrawingNumber.Format(CounterboreDiameter)}) so the counterbores do not overlap (got {DrawingNumber.Format(HoleSpacing)})"));
        }

        // Written as a negated comparison so that a NaN half width is also caught. The error goes
        // under squareSide even when only holeDiameter was left out, because a square side
        // overrides the diameter.
        if (!(ThroughHalfWidth > 0))
        {
            errors.Add(("squareSide", "neither squareSide nor holeDiameter gives a through hole"));
        }
        else if (ThroughHalfWidth * 2 > CounterboreDiameter)
        {
            // The key names whichever field actually sized the through hole: squareSide when a
            // square hole is present, otherwise holeDiameter.
            errors.Add((HasSquareHole ? "squareSide" : "holeDiameter", "the through hole is wider than the counterbore"));
        }

        // Stop again before the position checks, because they need a positive ThroughHalfWidth and
        // a counterbore at least as wide as the through hole. Without this, CountersinkDepth and
        // the bevel test would run on sizes already reported as wrong.
        if (errors.Count > 0)
        {
            return errors;
        }

        var counterboreHalf = CounterboreDiameter / 2;
        // For example, FirstX 20, spacing 30 and 4 holes put the last centre at 20 + 3 × 30 = 110.
        // With a counterbore of 20, the plate must then be at least 120 long.
        var lastCenter = FirstX + ((HoleCount - 1) * HoleSpacing);

        if (FirstX - counterboreHalf < 0)
        {
            errors.Add(("firstX", "the first hole falls outside the plate"));
        }

        if (lastCenter + counterboreHalf > Length)
        {
            // This is reported against holeSpacing rather than length, since the spacing is what
            // carries the last hole past the end.
            errors.Add(("holeSpacing", $"the last hole (at {DrawingNumber.Format(lastCenter)}) falls outside the plate length"));
        }

        if (HoleY - counterboreHalf < 0 || HoleY + counterboreHalf > Width)
        {
            errors.Add(("holeY", "the counterbore falls outside the plate width"));
        }

        // A bevel on the front and on the back each narrow the width left for the through hole.
        var runPerEnd = HasBevel ? BevelRun : 0;
        // Each bevel takes BevelRun off one long edge, so the two together take twice that from
        // the width. For example, a height of 3 at 45 degrees gives a run of 3, so the width must
        // exceed 6 and the through hole must lie between 3 and Width - 3.
        if (2 * runPerEnd >= Width)
        {
            errors.Add(("bevelAngle", "the bevels meet across the width"));
        }
        else if (HoleY - ThroughHalfWidth < runPerEnd || HoleY + ThroughHalfWidth > Width - runPerEnd)
        {
            errors.Add(("holeY", "the through hole cuts into a bevel"));
        }

        // The counterbore and the countersink below it must stay within the thickness.
        if (HasCountersink && CounterboreDepth + CountersinkDepth >= Thickness)
        {
            // The countersink depth is the transition half-width minus the through half-width,
            // divided by the tangent of half the angle. For example, a transition of 12, a round
            // hole of 6 and 90 degrees give (6 - 3) / 1 = 3. Added to the counterbore depth, the
            // total must stay below the thickness.
            errors.Add(("countersinkAngle", "the countersink goes through the plate"));
        }

        return errors;
    }
}
