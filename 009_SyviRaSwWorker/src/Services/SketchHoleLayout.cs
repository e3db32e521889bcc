/*
 * Rewrites the hole position sketches and PB square sketches of a part from a plan read from the
 * variables, then checks that the rebuilt model matches that plan. ApplyIfSupported drives
 * everything in order: it activates the part, sets feature suppression, rebuilds, resolves the
 * first row and each extra row, rewrites every sketch, rebuilds again and calls Validate. Validate
 * compares the model with the stored plan, from suppression states and dimension values down to
 * hole axes and square corners in the solid. The Edit, Delete and SelectEndpoints helpers share
 * the document's selection, so each one clears it first. ModelRows maps the stored sketch-space
 * centers back into model space.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Lays out the stock "Taladro" hole as a row of sketch points, redraws its PB
/// squares, and does the same for each extra hole row — a Hole Wizard feature
/// with its own position sketch and optional PB cut — then validates the
/// rebuilt part.
/// </summary>
internal sealed partial class SketchHoleLayout
{
    internal const string CountKey = "HoleCount";
    /// <summary>
    /// Prefix of the spacing dimensions that ReplacePoints creates, which are named with a
    /// two-digit index such as HoleSpacing01 and HoleSpacing02.
    /// </summary>
    internal const string SpacingKey = "HoleSpacing";
    internal const string GapKeyPrefix = "HoleGap";
    internal const string PBEnabledKey = "PBEnabled";
    internal const string RowHeightsKey = "HoleRowHeights";
    /// <summary>
    /// Absolute tolerance in system units, used by Near, by the transform comparisons and by the
    /// seed checks; Matches rounds to seven decimals, which is the same scale.
    /// </summary>
    private const double Tolerance = 1E-07;

    /// <summary>
    /// First-row hole centers in the coordinates of the "1er taladro" sketch, taken from
    /// plan.Positions; Validate compares both the sketch points and the solid's hole axes with
    /// them.
    /// </summary>
    private readonly (double X, double Y)[] _centers;
    private readonly SketchHolePlan _plan;
    private readonly bool _nativeProfile;
    private readonly ExtraRow[] _rows;
    /// <summary>
    /// Filled only by ApplyIfSupported after construction, in system units: angles are in radians
    /// and lengths are divided by 1000, so 90 becomes about 1.5708 and 5 becomes 0.005.
    /// </summary>
    private readonly Dictionary<string, double> _requestedDimensions = [];

    internal int Count => _plan.Count;

    internal bool BoreWallMayBeTrimmed => _plan.BoreWallMayBeTrimmed;

    private double HalfSquare => _plan.SquareSide / 2;

    /// <summary>
    /// A row's bore wall may be missing either because its PB square cuts it or because another row
    /// on the other face drills the same center.
    /// </summary>
    internal static bool RowBoreWallMayBeMissing(bool trimmedBySquare, bool repeatsOtherFace) =>
        trimmedBySquare || repeatsOtherFace;

    /// <summary>
    /// Only ApplyIfSupported creates instances, and only after every row has been resolved and the
    /// layout validated.
    /// </summary>
    private SketchHoleLayout(
        (double X, double Y)[] centers,
        SketchHolePlan plan,
        bool nativeProfile = false,
        ExtraRow[]? rows = null)
    {
        _nativeProfile = nativeProfile;
        _centers = centers;
        _plan = plan;
        _rows = rows ?? [];
    }

    /// <summary>
    /// Set once through the object initializer in ApplyIfSupported from ReadRowHeights(variables).
    /// </summary>
    internal bool RowHeights { get; private set; }

    /// <summary>
    /// Every hole row as (feature, count, boreWallMayBeTrimmed): the stock
    /// "Taladro" row first, then the extra rows in declaration order.
    /// </summary>
    internal IEnumerable<(string Feature, int Count, bool BoreWallMayBeTrimmed)> PositionLayouts =>
        _rows.Select(r => (r.Spec.Feature, r.Spec.Count, r.BoreWallMayBeTrimmed))
            .Prepend(("Taladro", Count, BoreWallMayBeTrimmed));

    /// <summary>
    /// Returns null for a non-part document, or when CountKey is absent and no extra rows are
    /// declared. Otherwise it edits the document and returns the layout only after Validate passes.
    /// Each failed precondition, selection or edit throws InvalidOperationException.
    /// </summary>
    internal static SketchHoleLayout? ApplyIfSupported(
        ModelDoc2 doc,
        SldWorks app,
        IReadOnlyDictionary<string, object> variables,
        HoleWizardOperationSet? operations = null)
    {
        if (doc is not PartDoc part)
            return null;
        // The row specs are read before the CountKey test so that extra rows declared without a
        // first row are rejected rather than ignored.
        var rowSpecs = HoleRowSpec.FromVariables(variables);
        if (!variables.ContainsKey(CountKey))
        {
            if (rowSpecs.Count != 0)
                throw new InvalidOperationException(
                    $"Extra hole rows need the first row ({CountKey}).");
            return null;
        }

        int errors = 0;
        // The part is activated without a rebuild, and its path is compared case-insensitively
        // with the active document's path, because the sketch editing and selection calls below
        // act on the active document.
        if (app.ActivateDoc3(
                doc.GetTitle(),
                false,
                (int)swRebuildOnActivation_e.swDontRebuildActiveDoc,
                ref errors) is not ModelDoc2 activeDoc
            || !activeDoc.GetPathName().Equals(doc.GetPathName(), StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Cannot activate the part for hole layout generation.");

        // Stays null when no operations are given, in which case the plan relies on the variables
        // alone.
        var nativeProfile = operations?.GetLayoutProfile(doc, "Taladro");
        var plan = SketchHolePlan.FromVariables(variables, nativeProfile);
        var holeFeature = part.FeatureByName("Taladro") as Feature
            ?? throw new InvalidOperationException($"{CountKey} requires the Taladro hole feature.");
        var cutFeature = part.FeatureByName("Cortar-Extruir2") as Feature
            ?? throw new InvalidOperationException($"{CountKey} requires the PB cut feature Cortar-Extruir2.");
        // "Taladro" is always made active; the PB cut is suppressed exactly when PB is off, so
        // PBEnabled false suppresses Cortar-Extruir2.
        SetSuppression(holeFeature, false);
        SetSuppression(cutFeature, !plan.PBEnabled);
        // Each extra row's cut is suppressed or made active here, before the rebuild, so the
        // rebuild covers every suppression change at once.
        var rowFeatures = rowSpecs
            .Select(spec => ResolveRowFeatures(part, spec, plan.PBEnabled))
            .ToArray();
        // The rebuild comes after all suppression changes and before any sketch is read.
        doc.ForceRebuild3(false);

        var positionsFeature = part.FeatureByName("1er taladro") as Feature;
        var positionsSketch = positionsFeature?.GetSpecificFeature2() as Sketch;
        if (positionsSketch is null || positionsSketch.Is3D())
            throw new InvalidOperationException($"{CountKey} requires the planar hole position sketch.");
        Feature? squaresFeature = null;
        Sketch? squaresSketch = null;
        if (plan.PBEnabled)
        {
            squaresFeature = part.FeatureByName("Croquis7") as Feature;
            squaresSketch = squaresFeature?.GetSpecificFeature2() as Sketch;
            if (squaresSketch is null || squaresSketch.Is3D())
                throw new InvalidOperationException("PB holes require the planar PB cut sketch Croquis7.");
            // The PB sketch must share the hole sketch's transform element by element within
            // Tolerance, because DrawSquares uses the hole centers as square centers unchanged.
            var holeTransform = positionsSketch.ModelToSketchTransform.ArrayData as double[] ?? [];
            var squareTransform = squaresSketch.ModelToSketchTransform.ArrayData as double[] ?? [];
            if (holeTransform.Length != squareTransform.Length
                || !holeTransform.Zip(squareTransform).All(p => Math.Abs(p.First - p.Second) < Tolerance))
                throw new InvalidOperationException("Hole and PB sketches must use the same coordinate system.");
        }

        var halfSquare = plan.SquareSide / 2;
        // Points are sorted by X; the leftmost one is the seed, which is kept, and ReplacePoints
        // deletes all the others.
        var points = Points(positionsSketch).OrderBy(p => p.X).ToArray();
        if (points.Length == 0)
            throw new InvalidOperationException("The hole position sketch has no seed point.");

        var seedPoint = points[0];
        var seedX = seedPoint.X;
        var seedY = seedPoint.Y;

        // The plan checks the seed before its positions are used; centers[0] is the seed position
        // and ReplacePoints creates no point for it.
        plan.ValidateSeed(seedX, seedY);
        var centers = plan.Positions;
        var firstFrame = Frame(positionsSketch);
        // The index i pairs each spec with the features that ResolveRowFeatures returned for it,
        // in the same order.
        var rows = rowSpecs.Select((spec, i) => ResolveRow(
            doc,
            spec,
            rowFeatures[i].Hole,
            rowFeatures[i].Cut,
            firstFrame,
            plan,
            operations)).ToArray();
        // Returns one flag per row, read by index below and in the ExtraRow construction; a true
        // flag marks a row that repeats another.
        var repeats = HoleRowSpec.ValidateLayout(
            plan,
            rows.Select(r => (r.Spec, r.Extent, r.Face)).ToArray());
        // With PB on, a row needs its own cut unless it repeats another row.
        for (var i = 0; i < rows.Length; i++)
            if (plan.PBEnabled && rows[i].SquaresFeature is null && !repeats[i])
                throw new InvalidOperationException(
                    $"Hole row {rows[i].Spec.Index} needs its PB cut " +
                    $"(HoleRow{rows[i].Spec.Index}.Cut) when {PBEnabledKey} is 1.");

        // Each ExtraRow keeps its centers twice: Centers in the first row's sketch coordinates
        // (from Spec.Positions) and SketchCenters in its own sketch's coordinates.
        var layout = new SketchHoleLayout(
            centers,
            plan,
            nativeProfile is not null,
            rows.Select((r, i) => new ExtraRow(
                    r.Spec,
                    r.PositionsFeature.Name,
                    r.SquaresFeature?.Name,
                    r.Spec.Positions,
                    r.SketchCenters,
                    r.Face,
                    repeats[i],
                    RowBoreWallMayBeMissing(r.BoreWallMayBeTrimmed, repeats[i])))
                .ToArray())
        {
            RowHeights = ReadRowHeights(variables)
        };
        // Only keys that are present in the variables are recorded; Validate later checks each
        // recorded value against the saved model.
        foreach (var key in new[]
                 {
                     "Profundidad de taladro hasta el siguiente@Croquis5",
                     "Ángulo de avellanado de medio@Croquis5",
                     "D1@Chaflán1",
                     "D2@Chaflán1"
                 })
        {
            // A native profile owns the @Croquis5 values, so they are neither recorded here nor
            // checked by Validate.
            if (nativeProfile is not null && key.EndsWith("@Croquis5", StringComparison.OrdinalIgnoreCase))
                continue;
            if (!variables.TryGetValue(key, out var raw)) continue;
            // The invariant culture makes a string value such as "1.5" parse with a dot on any
            // machine.
            var value = Convert.ToDouble(raw, System.Globalization.CultureInfo.InvariantCulture);
            // Keys that start with that angle prefix, and D2@Chaflán1, are taken as degrees and
            // become radians; every other key becomes value / 1000, so 2 gives 0.002.
            layout._requestedDimensions[key] = key.StartsWith("Ángulo", StringComparison.Ordinal)
                || key == "D2@Chaflán1"
                    ? value * Math.PI / 180
                    : value / 1000;
        }

        // Old square segments are deleted before the points are replaced, and new squares are
        // drawn afterwards around the final centers.
        if (plan.PBEnabled)
            DeleteSegments(doc, squaresFeature!, squaresSketch!);
        ReplacePoints(doc, app, positionsFeature!, points, centers, plan.GapAt, seedY);
        if (plan.PBEnabled)
            DrawSquares(doc, squaresFeature!, centers, halfSquare);
        // Each extra row follows the same delete, replace, draw order in its own sketches and
        // places its dimensions from the Y of its own seed point.
        foreach (var row in rows)
        {
            if (row.SquaresFeature is not null)
                DeleteSegments(doc, row.SquaresFeature, row.Squares!);
            ReplacePoints(doc, app, row.PositionsFeature, row.Points, row.SketchCenters,
                row.Spec.GapAt, row.Points[0].Y);
            if (row.SquaresFeature is not null)
                DrawSquares(doc, row.SquaresFeature, row.SketchCenters, halfSquare);
        }

        // The second rebuild makes the rewritten sketches drive the solid before Validate inspects
        // it.
        doc.ForceRebuild3(false);
        layout.Validate(doc, app);
        return layout;
    }

    /// <summary>
    /// Resolves one hole row's Hole Wizard feature, and its PB cut where given.
    /// The cut follows PBEnabled like the stock pair; a row without a cut
    /// returns none.
    /// </summary>
    private static (Feature Hole, Feature? Cut) ResolveRowFeatures(
        PartDoc part,
        HoleRowSpec spec,
        bool pbEnabled)
    {
        var hole = part.FeatureByName(spec.Feature) as Feature
            ?? throw new InvalidOperationException(
                $"Hole row {spec.Index} needs the hole feature '{spec.Feature}'.");
        // Only a Hole Wizard feature is accepted; unlike "Taladro", a suppressed row hole is
        // rejected instead of being made active.
        if (hole.GetTypeName2() != "HoleWzd")
            throw new InvalidOperationException(
                $"Hole row {spec.Index}: '{spec.Feature}' must be a Hole Wizard feature.");
        if (hole.IsSuppressed())
            throw new InvalidOperationException(
                $"Hole row {spec.Index}: the hole feature '{spec.Feature}' is suppressed; activate it with the row.");
        if (spec.Cut is null)
            return (hole, null);
        var cut = part.FeatureByName(spec.Cut) as Feature
            ?? throw new InvalidOperationException(
                $"Hole row {spec.Index} needs the cut feature '{spec.Cut}'.");
        // The row cut follows PBEnabled in the same way as Cortar-Extruir2.
        SetSuppression(cut, !pbEnabled);
        return (hole, cut);
    }

    /// <summary>
    /// Finds a row's position sketch and, with PB on, its cut sketch. It then checks that the row
    /// lies on the first row's plane or on the opposite face and that its seed matches the spec
    /// offsets, and maps the spec positions into the row's own sketch coordinates.
    /// </summary>
    private static RowWork ResolveRow(
        ModelDoc2 doc,
        HoleRowSpec spec,
        Feature hole,
        Feature? cut,
        SketchFrame first,
        SketchHolePlan plan,
        HoleWizardOperationSet? operations)
    {
        var part = (PartDoc)doc;
        var row = $"Hole row {spec.Index}";
        // Unless named, the position sketch is the hole feature's one child
        // sketch without segments; a sketch holding segments draws PB squares,
        // not seed points.
        var positionsFeature = spec.Sketch is null
            ? SingleSketch(
                hole,
                s => ((s.GetSketchSegments() as object[]) ?? []).Length == 0,
                $"{row}: cannot tell the position sketch of '{spec.Feature}'; " +
                $"name it with HoleRow{spec.Index}.Sketch.")
            : part.FeatureByName(spec.Sketch) as Feature
              ?? throw new InvalidOperationException($"{row} needs the position sketch '{spec.Sketch}'.");
        var positionsSketch = positionsFeature.GetSpecificFeature2() as Sketch;
        if (positionsSketch is null || positionsSketch.Is3D())
            throw new InvalidOperationException($"{row} requires a planar hole position sketch.");
        var frame = Frame(positionsSketch);
        // FaceOf returns null for any sketch that lies neither on the first plane nor Thickness
        // away on the opposite face, and that rejects the row.
        var face = SketchFrame.FaceOf(first, frame, plan.Thickness)
            ?? throw new InvalidOperationException(
                $"{row}: its position sketch must lie on the plane of the first row or on the opposite face of the part.");

        Feature? squaresFeature = null;
        Sketch? squares = null;
        // A cut sketch is needed only when PB is on and the row names a cut; otherwise the row's
        // squares are neither deleted nor drawn.
        if (plan.PBEnabled && cut is not null)
        {
            // Without a name, the cut must own exactly one sketch of any kind.
            squaresFeature = spec.CutSketch is null
                ? SingleSketch(cut, _ => true, $"{row}: cannot tell the sketch of the cut '{spec.Cut}'; " +
                                               $"name it with HoleRow{spec.Index}.CutSketch.")
                : part.FeatureByName(spec.CutSketch) as Feature
                  ?? throw new InvalidOperationException($"{row} needs the PB cut sketch '{spec.CutSketch}'.");
            squares = squaresFeature.GetSpecificFeature2() as Sketch;
            if (squares is null || squares.Is3D())
                throw new InvalidOperationException($"{row}: PB holes require a planar cut sketch.");
            if (!Frame(squares).SameAs(frame))
                throw new InvalidOperationException($"{row}: hole and PB sketches must use the same coordinate system.");
        }

        // A profile from the operations takes precedence; otherwise it is read from the hole's own
        // Wizard definition.
        var nativeProfile = operations?.GetLayoutProfile(doc, spec.Feature);
        if (nativeProfile is null)
        {
            if (hole.GetDefinition() is not WizardHoleFeatureData2 definition)
                throw new InvalidOperationException($"{row}: cannot read the hole definition of '{spec.Feature}'.");
            nativeProfile = HoleWizardOperationSet.ReadProfile(definition);
        }
        // For example, with a side of 10 the diagonal is about 14.14, so a bore of 15 fails while
        // a bore of 12 passes.
        if (plan.PBEnabled && plan.SquareSide * Math.Sqrt(2) <= nativeProfile.BoreDiameter)
            throw new InvalidOperationException(
                $"{row}: the PB square diagonal must exceed the bore diameter so its corners remain in the solid.");

        // Points are sorted by their X in the first row's frame, so the seed is the one leftmost
        // in first-row terms, even when the row's own sketch axes point the other way.
        var anchor = Points(positionsSketch).OrderBy(p => frame.To(first, [p.X, p.Y, p.Z])[0]).ToArray();
        if (anchor.Length == 0)
            throw new InvalidOperationException($"{row}: the hole position sketch has no seed point.");
        var seed = frame.To(first, [anchor[0].X, anchor[0].Y, anchor[0].Z]);
        // The seed is compared in first-row coordinates, the same frame that the HoleRow offsets
        // use.
        if (Math.Abs(seed[0] - spec.OffsetX) > Tolerance || Math.Abs(seed[1] - spec.OffsetY) > Tolerance)
            throw new InvalidOperationException(
                $"{row}: the hole seed does not match HoleRow{spec.Index}.X and " +
                $"HoleRow{spec.Index}.Y.");

        // An opposite-face row's centers lie at Z = -Thickness in the first frame, so a thickness
        // of 0.01 gives depth -0.01 before the points are mapped into the row's frame and Z is
        // dropped.
        var depth = face == RowFace.Opposite ? -plan.Thickness : 0;
        var centers = spec.Positions
            .Select(p => first.To(frame, [p.Item1, p.Item2, depth]))
            .Select(p => (p[0], p[1]))
            .ToArray();

        // Half of the larger of the square side (with PB on) and the outer diameter; a 0.012
        // square with a 0.008 outer diameter gives 0.006, and with PB off it gives 0.004.
        var extent = Math.Max(plan.PBEnabled ? plan.SquareSide : 0, nativeProfile.OuterDiameter) / 2;
        return new RowWork(
            spec,
            positionsFeature,
            anchor,
            squaresFeature,
            squares,
            extent,
            plan.PBEnabled && plan.SquareSide >= nativeProfile.BoreDiameter,
            face,
            centers);
    }

    /// <summary>
    /// Walks the owner's sub-features and returns the single sketch that passes the filter; zero
    /// matches and several matches both throw the given error.
    /// </summary>
    private static Feature SingleSketch(Feature owner, Func<Sketch, bool> matches, string error)
    {
        var found = new List<Feature>();
        for (var child = owner.GetFirstSubFeature() as Feature;
             child is not null;
             child = child.GetNextSubFeature() as Feature)
        {
            if (child.GetSpecificFeature2() is Sketch sketch && matches(sketch))
                found.Add(child);
        }

        if (found.Count != 1)
            throw new InvalidOperationException(error);
        return found[0];
    }

    /// <summary>
    /// An empty array is passed when the transform data is not a double array.
    /// </summary>
    private static SketchFrame Frame(Sketch sketch) =>
        new((sketch.ModelToSketchTransform.ArrayData as double[]) ?? []);

    /// <summary>
    /// Selects every segment while the sketch is open and deletes them all together; an empty
    /// sketch deletes nothing.
    /// </summary>
    private static void DeleteSegments(ModelDoc2 doc, Feature feature, Sketch sketch) =>
        Edit(doc, feature, () =>
        {
            var segments = (((sketch.GetSketchSegments() as object[]) ?? []))
                .Cast<SketchSegment>().ToArray();
            Delete(doc, segments.Select(s => (Func<bool>)(() => s.Select4(true, null))));
        });

    /// <summary>
    /// Keeps points[0], deletes the other points, then creates one point for each center after the
    /// first. Each new point is held horizontal to the previous one and dimensioned by gapAt(i -
    /// 1). For example, 3 centers give 2 new points and the dimensions HoleSpacing01 and
    /// HoleSpacing02.
    /// </summary>
    private static void ReplacePoints(
        ModelDoc2 doc,
        SldWorks app,
        Feature positionsFeature,
        SketchPoint[] points,
        (double X, double Y)[] centers,
        Func<int, double> gapAt,
        double seedY)
    {
        // Turn off the dimension value prompt so each new spacing dimension
        // takes the system value set below.
        var inputDimValue = app.GetUserPreferenceToggle(
            (int)swUserPreferenceToggle_e.swInputDimValOnCreate);
        // The finally block restores the user's setting even when an edit throws.
        app.SetUserPreferenceToggle(
            (int)swUserPreferenceToggle_e.swInputDimValOnCreate,
            false);
        try
        {
            Edit(doc, positionsFeature, () =>
            {
                Delete(doc, points.Skip(1).Select(p => (Func<bool>)(() => p.Select4(true, null))));
                var previous = points[0];
                for (var i = 1; i < centers.Length; i++)
                {
                    // New points are created at Z = 0 in the open sketch's own coordinates.
                    var point = doc.SketchManager.CreatePoint(centers[i].X, centers[i].Y, 0)
                        ?? throw new InvalidOperationException($"Cannot create hole position {i + 1}.");
                    SelectEndpoints(doc, previous, point);
                    doc.SketchAddConstraints("sgHORIZONTALPOINTS2D");
                    // The pair is selected again before the dimension is added, so the dimension
                    // measures between the same two points.
                    SelectEndpoints(doc, previous, point);
                    var gap = gapAt(i - 1);
                    // The dimension text is placed midway between the two points and 0.05 above
                    // the seed, clear of the points.
                    var dimension = doc.AddHorizontalDimension2(
                            (centers[i - 1].X + centers[i].X) / 2,
                            seedY + 0.05,
                            0) as DisplayDimension
                        ?? throw new InvalidOperationException($"Cannot dimension hole position {i + 1}.");
                    var iDimension = dimension.GetDimension2(0);
                    iDimension.Name = $"{SpacingKey}{i:00}";
                    // SetSystemValue3 sets the exact gap in this configuration only; any status
                    // other than success throws.
                    if (iDimension.SetSystemValue3(
                            gap,
                            (int)swSetValueInConfiguration_e.swSetValue_InThisConfiguration,
                            null) != (int)swSetValueReturnStatus_e.swSetValue_Successful)
                        throw new InvalidOperationException("Cannot set the hole spacing dimension.");
                    previous = point;
                }
            });
        }
        finally
        {
            app.SetUserPreferenceToggle(
                (int)swUserPreferenceToggle_e.swInputDimValOnCreate,
                inputDimValue);
        }
    }

    /// <summary>
    /// Draws one closed square of four lines around each center and fixes every line. A center at
    /// (0, 0) with halfSquare 0.005 gives corners at (±0.005, ±0.005).
    /// </summary>
    private static void DrawSquares(
        ModelDoc2 doc,
        Feature feature,
        (double X, double Y)[] centers,
        double halfSquare) =>
        Edit(doc, feature, () =>
        {
            foreach (var center in centers)
            {
                (double X, double Y)[] corners =
                [
                    (center.X - halfSquare, center.Y - halfSquare),
                    (center.X + halfSquare, center.Y - halfSquare),
                    (center.X + halfSquare, center.Y + halfSquare),
                    (center.X - halfSquare, center.Y + halfSquare)
                ];
                var segments = new List<SketchSegment>();
                var add = doc.SketchManager.AddToDB;
                // AddToDB is saved and set to true so the lines go straight into the sketch at the
                // given coordinates; the finally block restores the previous value.
                doc.SketchManager.AddToDB = true;
                try
                {
                    for (var i = 0; i < 4; i++)
                    {
                        var first = corners[i];
                        // The modulo joins the fourth corner back to the first and closes the
                        // square.
                        var second = corners[(i + 1) % 4];
                        segments.Add(
                            doc.SketchManager.CreateLine(first.X, first.Y, 0, second.X, second.Y, 0)
                            ?? throw new InvalidOperationException("Cannot create PB square edge."));
                    }
                }
                finally
                {
                    doc.SketchManager.AddToDB = add;
                }

                foreach (var segment in segments)
                {
                    // Each segment is selected alone so that sgFIXED applies to that segment only.
                    doc.ClearSelection2(true);
                    if (!segment.Select4(false, null))
                        throw new InvalidOperationException("Cannot select PB square edge.");
                    doc.SketchAddConstraints("sgFIXED");
                }
            }
        });

    /// <summary>
    /// Checks the saved model against the plan: suppression states, dimension values, rebuild
    /// errors, sketch points, square segment counts, hole axes in the solid and, with PB on, the
    /// square corners among the body's vertices. The first mismatch throws.
    /// </summary>
    internal void Validate(ModelDoc2 doc, SldWorks app)
    {
        var part = (PartDoc)doc;
        if (part.FeatureByName("Taladro") is not Feature hole || hole.IsSuppressed())
            throw new InvalidOperationException("The saved Taladro feature must be active.");
        // The cut must be suppressed exactly when PBEnabled is false.
        if (part.FeatureByName("Cortar-Extruir2") is not Feature cut || cut.IsSuppressed() == _plan.PBEnabled)
            throw new InvalidOperationException("The saved PB cut suppression differs from PBEnabled.");
        foreach (var (key, requested) in _requestedDimensions)
        {
            if (_nativeProfile && key.EndsWith("@Croquis5", StringComparison.OrdinalIgnoreCase))
                continue;
            if (doc.IParameter(key) is not IDimension dimension
                || !Near(dimension.GetSystemValue2(""), requested))
                throw new InvalidOperationException($"Saved dimension '{key}' differs from the requested value.");
        }

        // Plan values are compared with the stored model parameters within Tolerance.
        foreach (var (key, requested) in
                 new[]
                     {
                         ("D1@Croquis1", _plan.Length),
                         ("D2@Croquis1", _plan.Width),
                         ("D1@Grueso_Ancho_Largo", _plan.Thickness),
                         ("D1@1er taladro", _plan.OffsetX),
                         ("D2@1er taladro", _plan.OffsetY),
                         ("Diámetro de taladro hasta el siguiente@Croquis5", _plan.BoreDiameter),
                         ("Diámetro de avellanado de medio@Croquis5", _plan.IntermediateDiameter),
                         ("Diámetro de refrentado@Croquis5", _plan.CounterboreDiameter),
                         ("Profundidad de refrentado@Croquis5", _plan.CounterboreDepth)
                     })
        {
            if (_nativeProfile && key.EndsWith("@Croquis5", StringComparison.OrdinalIgnoreCase))
                continue;
            if (doc.IParameter(key) is not IDimension dimension
                || !Near(dimension.GetSystemValue2(""), requested))
                throw new InvalidOperationException($"Saved dimension '{key}' differs from the requested value.");
        }

        for (var feature = doc.FirstFeature() as Feature; feature is not null; feature = feature.GetNextFeature() as Feature)
        {
            // Only features that report an error code while not suppressed fail the check.
            if (feature.GetErrorCode2(out var suppressed) != 0 && !suppressed)
                throw new InvalidOperationException($"Feature {feature.Name} has a rebuild error.");
        }

        var sketch = ((Feature)part.FeatureByName("1er taladro")).GetSpecificFeature2() as Sketch;
        var actual = Points(sketch!);
        // Both the count of points and the position of each one must match; the seed is included
        // in the comparison.
        if (actual.Length != _centers.Length || _centers.Any(c => !actual.Any(
                p => Near(p.X, c.X) && Near(p.Y, c.Y))))
            throw new InvalidOperationException("Generated hole positions differ from the requested layout.");
        if (_plan.PBEnabled)
        {
            var squares = ((Feature)part.FeatureByName("Croquis7")).GetSpecificFeature2() as Sketch;
            var segmentCount = (((squares!.GetSketchSegments() as object[])) ?? []).Length;
            // Four line segments per hole, so 5 holes must leave 20 segments.
            if (segmentCount != _centers.Length * 4)
                throw new InvalidOperationException("Generated PB square count differs from the hole count.");
        }
        foreach (var extra in _rows)
        {
            var spec = extra.Spec;
            if (part.FeatureByName(spec.Feature) is not Feature rowHole || rowHole.IsSuppressed())
                throw new InvalidOperationException(
                    $"The saved hole feature of row {spec.Index} ('{spec.Feature}') must be active.");
            // A row without a named cut skips this suppression check.
            if (spec.Cut is not null
                && (part.FeatureByName(spec.Cut) is not Feature rowCut
                    || rowCut.IsSuppressed() == _plan.PBEnabled))
                throw new InvalidOperationException(
                    $"The saved PB cut suppression of row {spec.Index} differs from PBEnabled.");
            var rowSketch = ((Feature)part.FeatureByName(extra.PositionsSketch)).GetSpecificFeature2() as Sketch;
            var rowActual = Points(rowSketch!);
            // Points are compared in the row's own sketch coordinates (SketchCenters), while the
            // segment count uses Centers, which has the same length.
            if (rowActual.Length != extra.SketchCenters.Length
                || extra.SketchCenters.Any(c => !rowActual.Any(p => Near(p.X, c.X) && Near(p.Y, c.Y))))
                throw new InvalidOperationException(
                    $"Generated hole positions of row {spec.Index} differ from the requested layout.");
            if (_plan.PBEnabled && extra.SquaresSketch is not null)
            {
                var rowSquares = ((Feature)part.FeatureByName(extra.SquaresSketch)).GetSpecificFeature2() as Sketch;
                var rowSegments = (((rowSquares!.GetSketchSegments() as object[])) ?? []).Length;
                if (rowSegments != extra.Centers.Length * 4)
                    throw new InvalidOperationException(
                        $"Generated PB square count of row {spec.Index} differs from its hole count.");
            }
        }

        // Check the solid itself: the hole axes of every row and, with PB,
        // the corners of each square among the body's vertices.
        var math = (MathUtility)app.GetMathUtility();
        var transform = sketch!.ModelToSketchTransform;
        // Maps a model point into the first sketch's coordinates and yields an empty array when
        // the mapping fails.
        double[] ToSketch(double[] point) =>
            (math.CreatePoint(point) as MathPoint)?.MultiplyTransform(transform) is MathPoint mapped
            && mapped.ArrayData is double[] coordinates
                ? coordinates
                : [];
        // The sketch-space Z of the model origin, which is where first-face square corners are
        // expected.
        var exitZ = ToSketch(new double[3])[2];
        var found = HolesOf(part, app, "Taladro");
        // Matches compares only the first two coordinates of each found entry with the centers.
        if (!Matches(found, _centers))
            throw new InvalidOperationException("The solid does not contain exactly the requested hole axes.");
        foreach (var center in _centers)
        {
            var profile = found.Where(p => Near(p.Model[0], center.X) && Near(p.Model[1], center.Y)).ToArray();
            // Each center's found entries are passed as (radius, depth) pairs to the plan, unless
            // a native profile is in use.
            if (!_nativeProfile)
                _plan.ValidatePhysicalHole(profile.Select(p => (p.Diameter / 2, p.Depth)));
        }

        // Each extra row owns its own hole feature; every row must have left
        // exactly its axes in the solid.
        foreach (var extra in _rows)
            if (!Matches(HolesOf(part, app, extra.Spec.Feature), extra.Centers))
                throw new InvalidOperationException(
                    $"The solid does not contain exactly the requested hole axes of row {extra.Spec.Index}.");
        // Without PB there are no square corners to check, so validation ends here.
        if (!_plan.PBEnabled) return;
        // Both ends of every edge of every face of the solid bodies are collected, mapped into
        // sketch coordinates; shared vertices repeat, which the Any test below tolerates.
        var vertices = new List<double[]>();
        foreach (Body2 body in ((object[])part.GetBodies2((int)swBodyType_e.swSolidBody, false) ?? []))
            foreach (Face2 face in ((object[])body.GetFaces() ?? []))
                foreach (Edge edge in ((object[])face.GetEdges() ?? []))
                {
                    if (edge.GetStartVertex() is Vertex s)
                        vertices.Add(ToSketch((double[])s.GetPoint()));
                    if (edge.GetEndVertex() is Vertex e)
                        vertices.Add(ToSketch((double[])e.GetPoint()));
                }

        // First-face squares lie at the exit plane, opposite-face squares at
        // the sketch plane; a center holed from both faces may show its
        // corners anywhere between the two.
        var sameFace = _centers.Concat(_rows.Where(r => r.Face == RowFace.Same).SelectMany(r => r.Centers)).ToArray();
        var otherFace = _rows.Where(r => r.Face == RowFace.Opposite).SelectMany(r => r.Centers).ToArray();
        // low and high bound the band between the exit plane and the sketch plane; with exitZ =
        // -0.01 the band is -0.01 to 0.
        var low = Math.Min(exitZ, 0);
        var high = Math.Max(exitZ, 0);
        foreach (var (center, exit, both) in sameFace.Select(c => (c, exit: exitZ, both: SharesCenter(c, otherFace)))
                     .Concat(otherFace.Select(c => (c, exit: 0.0, both: SharesCenter(c, sameFace)))))
            foreach (var dx in new[] { -HalfSquare, HalfSquare })
            foreach (var dy in new[] { -HalfSquare, HalfSquare })
            {
                // X and Y must match the corner within tolerance, and Z must equal the expected
                // plane, or lie anywhere in the band for a center holed from both faces.
                bool IsCorner(double[] p) => Near(p[0], center.X + dx) && Near(p[1], center.Y + dy)
                    && (both
                        ? p[2] > low - Tolerance && p[2] < high + Tolerance
                        : Near(p[2], exit));
                if (!vertices.Any(IsCorner))
                    throw new InvalidOperationException("A physical PB square is missing or is not centered on its hole.");
            }
    }

    /// <summary>
    /// The first row, which is always the stock "Taladro" row.
    /// </summary>
    internal HoleRow ModelRow(ModelDoc2 doc, SldWorks app) => ModelRows(doc, app)[0];

    /// <summary>
    /// Every hole row in model space: the stock row first, then each extra row
    /// that does not repeat another, in declaration order.
    /// </summary>
    internal IReadOnlyList<HoleRow> ModelRows(ModelDoc2 doc, SldWorks app)
    {
        // Inverts the first sketch's transform so that sketch coordinates map into model space.
        var sketch = ((Feature)((PartDoc)doc).FeatureByName("1er taladro")).GetSpecificFeature2() as Sketch;
        var math = (MathUtility)app.GetMathUtility();
        var toModel = (MathTransform)sketch!.ModelToSketchTransform.Inverse();
        double[] Model(double x, double y, double z) =>
            (math.CreatePoint(new[] { x, y, z }) as MathPoint)?.MultiplyTransform(toModel) is MathPoint mapped
            && mapped.ArrayData is double[] coordinates
                ? coordinates
                : [];
        var origin = Model(0, 0, 0);
        var tip = Model(0, 0, 1);
        var unit = Model(1, 0, 0);
        // axis is the model image of the sketch normal and direction is the image of the sketch X
        // unit, each taken as a difference from the mapped origin.
        var axis = new[] { tip[0] - origin[0], tip[1] - origin[1], tip[2] - origin[2] };
        var direction = unit.Zip(origin, (p, o) => p - o).ToArray();
        HoleRow Row(double[][] centers, double[] gaps) => new(centers, axis, gaps, direction);
        // A row of n centers gets n - 1 gaps, so 4 centers take gapAt(0) through gapAt(2).
        HoleRow RowAt((double X, double Y)[] centers, Func<int, double> gapAt) =>
            Row(centers.Select(c => Model(c.X, c.Y, 0)).ToArray(), Enumerable.Range(0, centers.Length - 1).Select(gapAt).ToArray());
        // Rows that repeat another are left out, so each set of hole positions appears once.
        return _rows.Where(r => !r.Repeats).Select(r => RowAt(r.Centers, r.Spec.GapAt))
            .Prepend(RowAt(_centers, _plan.GapAt)).ToArray();
    }

    /// <summary>
    /// Does nothing when the state already matches; otherwise it changes this configuration only
    /// and confirms the new state after the call.
    /// </summary>
    private static void SetSuppression(Feature feature, bool suppressed)
    {
        if (feature.IsSuppressed() == suppressed) return;
        var action = suppressed
            ? swFeatureSuppressionAction_e.swSuppressFeature
            : swFeatureSuppressionAction_e.swUnSuppressFeature;
        if (!feature.SetSuppression2((int)action, (int)swInConfigurationOpts_e.swThisConfiguration, null)
            || feature.IsSuppressed() != suppressed)
            throw new InvalidOperationException(
                $"Cannot set feature {feature.Name} to {(suppressed ? "suppressed" : "active")}.");
    }

    /// <summary>
    /// Returns an empty array when the sketch reports no point array.
    /// </summary>
    private static SketchPoint[] Points(Sketch sketch) =>
        (((sketch.GetSketchPoints2() as object[]) ?? [])).Cast<SketchPoint>().ToArray();

    /// <summary>
    /// Strict comparison: a difference exactly equal to Tolerance does not count as near.
    /// </summary>
    private static bool Near(double a, double b) => Math.Abs(a - b) < Tolerance;

    /// <summary>
    /// Opens the feature's sketch, runs the action and always closes the sketch with
    /// InsertSketch(true), even when the action throws, so no later call finds a sketch still open.
    /// </summary>
    private static void Edit(ModelDoc2 doc, Feature feature, Action action)
    {
        doc.ClearSelection2(true);
        if (!feature.Select2(false, 0))
            throw new InvalidOperationException($"Cannot select sketch {feature.Name}.");
        doc.EditSketch();
        if (doc.SketchManager.ActiveSketch is null)
            throw new InvalidOperationException($"Cannot edit sketch {feature.Name}.");
        try { action(); }
        finally
        {
            doc.ClearSelection2(true);
            doc.SketchManager.InsertSketch(true);
        }
    }

    private static void SelectEndpoints(ModelDoc2 doc, SketchPoint a, SketchPoint b)
    {
        doc.ClearSelection2(true);
        // The first point replaces the selection and the second is added to it.
        if (!a.Select4(false, null) || !b.Select4(true, null))
            throw new InvalidOperationException("Cannot select hole spacing endpoints.");
    }

    /// <summary>
    /// Every selector must succeed and appends to one shared selection, which is deleted at once;
    /// an empty list deletes nothing.
    /// </summary>
    private static void Delete(ModelDoc2 doc, IEnumerable<Func<bool>> selectors)
    {
        doc.ClearSelection2(true);
        var any = false;
        foreach (var select in selectors)
        {
            if (!select()) throw new InvalidOperationException("Cannot select existing sketch geometry for replacement.");
            any = true;
        }

        if (any && !doc.Extension.DeleteSelection2(0))
            throw new InvalidOperationException("Cannot replace existing sketch geometry.");
        doc.ClearSelection2(true);
    }

    /// <summary>
    /// The distinct positions, rounded to seven decimals, must number exactly the centers, and each
    /// center needs a found entry within Tolerance. Found (0.01, 0), (0.01, 0) and (0.03, 0) count
    /// as 2 positions, which matches centers (0.01, 0) and (0.03, 0).
    /// </summary>
    internal static bool Matches(List<(double[] Model, double Diameter, double Depth)> found, (double X, double Y)[] centers) =>
        found
            .Select(p => (X: Math.Round(p.Model[0], 7), Y: Math.Round(p.Model[1], 7)))
            .Distinct()
            .Count() == centers.Length
        && centers.All(c => found.Any(p => Near(p.Model[0], c.X) && Near(p.Model[1], c.Y)));

    /// <summary>True when one of the other centers lies at the same position.</summary>
    internal static bool SharesCenter((double X, double Y) center, (double X, double Y)[] others) =>
        others.Any(o => Near(o.X, center.X) && Near(o.Y, center.Y));

    /// <summary>
    /// Stored form of each extra row. It holds sketch names rather than live features, and Validate
    /// and ModelRows look the features up again by those names.
    /// </summary>
    private sealed record ExtraRow(
        HoleRowSpec Spec,
        string PositionsSketch,
        string? SquaresSketch,
        (double X, double Y)[] Centers,
        (double X, double Y)[] SketchCenters,
        RowFace Face,
        bool Repeats,
        bool BoreWallMayBeTrimmed);

    /// <summary>
    /// Working state of one row between ResolveRow and the sketch rewrite. It holds the live
    /// features, the seed-first sorted points and the extent that ValidateLayout checks.
    /// </summary>
    private sealed record RowWork(
        HoleRowSpec Spec,
        Feature PositionsFeature,
        SketchPoint[] Points,
        Feature? SquaresFeature,
        Sketch? Squares,
        double Extent,
        bool BoreWallMayBeTrimmed,
        RowFace Face,
        (double X, double Y)[] SketchCenters);
}
