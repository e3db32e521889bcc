/*
 * Builds a hole-row layout from a dictionary of named inputs, dividing millimetre values by 1000
 * into SI units, and rejects layouts whose holes or PB squares overlap or leave the part.
 * FromVariables reads the count, the optional PB selector, the dimensions (bore values may come
 * from a NativeHoleProfile instead) and optional per-gap spacing, then checks the geometry with
 * Extent, GapAt and Positions. After a solid is built, ValidatePhysicalHole and ValidateSeed
 * compare measured values with the plan, using a 1e-7 tolerance.
 */
using System.Globalization;

namespace SyviRa.SwWorker.Services;

/// <summary>Normalized SI plan for the V/PB hole rows.</summary>
internal sealed record SketchHolePlan(
    int Count, double Spacing, double SquareSide,
    double BoreDiameter, double IntermediateDiameter,
    double CounterboreDiameter, double CounterboreDepth,
    double Length, double Width, double Thickness,
    double OffsetX, double OffsetY,
    bool PBEnabled = true, double[]? Gaps = null)
{
    /// <summary>
    /// ValidatePhysicalHole uses this to skip the bore-wall check. A square at least as wide as the
    /// bore covers the bore's circle.
    /// </summary>
    internal bool BoreWallMayBeTrimmed => PBEnabled && SquareSide >= BoreDiameter;

    /// <summary>Largest xy radius occupiable by any feature represented by the plan.</summary>
    internal double Extent => Math.Max(PBEnabled ? SquareSide : 0, CounterboreDiameter) / 2;

    /// <summary>
    /// Gap i lies between hole i and hole i+1. ReadGaps guarantees that Gaps holds exactly Count-1
    /// entries.
    /// </summary>
    internal double GapAt(int index) => Gaps?[index] ?? Spacing;

    internal (double X, double Y)[] Positions
    {
        get
        {
            // Builds a new array on every access. Holes share OffsetY and step along X, so offset
            // 0.02 with gaps 0.03 and 0.04 gives X values 0.02, 0.05 and 0.09.
            var positions = new (double, double)[Count];
            double x = OffsetX;
            for (int i = 0; i < Count; i++)
            {
                if (i > 0) x += GapAt(i - 1);
                positions[i] = (x, OffsetY);
            }
            return positions;
        }
    }

    internal static SketchHolePlan FromVariables(
        IReadOnlyDictionary<string, object> variables,
        NativeHoleProfile? profile = null)
    {
        // Rejects fractional values such as 2.5 before the cast to int below.
        double countDouble = Number(variables, "HoleCount");
        if (countDouble != Math.Truncate(countDouble) || countDouble < 1 || countDouble > 50)
            throw new InvalidOperationException("Hole count must be an integer between 1 and 50.");
        bool pbEnabled = true;
        // If the key is absent, PB stays on.
        if (variables.TryGetValue("PBEnabled", out var rawPb))
        {
            double selector;
            // Null and bool are rejected explicitly so that true and false are not silently
            // converted to 1 and 0. Conversion errors are rewrapped with the same message.
            try { if (rawPb is null || rawPb is bool) throw new InvalidOperationException("PBEnabled must be 0 (V) or 1 (PB)."); selector = Number(variables, "PBEnabled"); }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
            { throw new InvalidOperationException("PBEnabled must be 0 (V) or 1 (PB).", ex); }
            if (selector != 0 && selector != 1) throw new InvalidOperationException("PBEnabled must be 0 (V) or 1 (PB).");
            pbEnabled = selector == 1;
        }
        // When a profile is given, the ?? skips the matching Croquis5 lookups, so those keys may
        // be missing. OuterDiameter then fills both the intermediate and the counterbore diameter.
        // In V mode the square side is 0 and its key is never read.
        var plan = new SketchHolePlan(
            (int)countDouble, Millimeters(variables, "HoleSpacing"),
            pbEnabled ? Millimeters(variables, "PBSquareSide") : 0,
            profile?.BoreDiameter ?? Millimeters(variables, "Diámetro de taladro hasta el siguiente@Croquis5"),
            profile?.OuterDiameter ?? Millimeters(variables, "Diámetro de avellanado de medio@Croquis5"),
            profile?.OuterDiameter ?? Millimeters(variables, "Diámetro de refrentado@Croquis5"),
            profile?.RecessDepth ?? Millimeters(variables, "Profundidad de refrentado@Croquis5"),
            Millimeters(variables, "D1@Croquis1"), Millimeters(variables, "D2@Croquis1"),
            Millimeters(variables, "D1@Grueso_Ancho_Largo"), Millimeters(variables, "D1@1er taladro"),
            Millimeters(variables, "D2@1er taladro"), pbEnabled, ReadGaps(variables, (int)countDouble));

        // The corners must reach past the bore. For a bore of 0.01, the side must exceed about
        // 0.00707.
        if (plan.PBEnabled && plan.SquareSide * Math.Sqrt(2) <= plan.BoreDiameter)
            throw new InvalidOperationException("The PB square diagonal must exceed the bore diameter so its corners remain in the solid.");

        if (profile is null && (plan.BoreDiameter >= plan.IntermediateDiameter || plan.IntermediateDiameter > plan.CounterboreDiameter))
            throw new InvalidOperationException("The bore diameter must be smaller than the intermediate diameter, which must not exceed the counterbore diameter.");
        // Profile values bypass Millimeters, so they get no scaling and no positivity check there.
        // A recess depth of 0 is allowed.
        if (profile is not null && (!double.IsFinite(profile.BoreDiameter) || !double.IsFinite(profile.OuterDiameter)
            || profile.BoreDiameter <= 0 || profile.OuterDiameter < profile.BoreDiameter
            || !double.IsFinite(profile.RecessDepth) || profile.RecessDepth < 0))
            throw new InvalidOperationException("Invalid native hole profile dimensions.");
        if (plan.CounterboreDepth >= plan.Thickness)
            throw new InvalidOperationException("Counterbore depth must be smaller than the part thickness.");
        double extent = plan.Extent;
        // With a Count of 1 the range is empty and no gap is checked. Otherwise every gap must
        // exceed twice the extent, so neighbouring features cannot touch.
        if (Enumerable.Range(0, plan.Count - 1).Any(i => plan.GapAt(i) <= extent * 2))
            throw new InvalidOperationException("Hole spacing must exceed the largest hole or PB square width.");
        // All four comparisons are strict. A feature that touches an edge of the part is also
        // rejected.
        if (plan.OffsetX <= extent
            || plan.Positions[^1].X + extent >= plan.Length
            || plan.OffsetY <= extent || plan.OffsetY + extent >= plan.Width)
            throw new InvalidOperationException("The requested holes or PB squares extend outside the part.");
        return plan;
    }

    /// <summary>Validates the hole surfaces found on the built solid.</summary>
    internal void ValidatePhysicalHole(IEnumerable<(double Radius, double Level)> surfaces)
    {
        // Materialized once because the surfaces may be enumerated twice.
        var observed = surfaces.ToArray();
        // The bore wall is checked unless a PB square at least as wide as the bore trims it.
        if (!BoreWallMayBeTrimmed
            && !observed.Any(p => Math.Abs(p.Radius - BoreDiameter / 2) < 1e-7))
            throw new InvalidOperationException("A physical hole diameter differs from the requested bore diameter.");
        // Radius and depth must match on the same surface. Matching values spread across two
        // different surfaces do not pass.
        if (!observed.Any(p => Math.Abs(p.Radius - CounterboreDiameter / 2) < 1e-7
                               && Math.Abs(p.Level - CounterboreDepth) < 1e-7))
            throw new InvalidOperationException("A physical counterbore diameter or depth differs from the requested dimensions.");
    }

    /// <summary>Verifies that the seed remains the exact requested V/PB offset.</summary>
    internal void ValidateSeed(double x, double y)
    {
        if (Math.Abs(x - OffsetX) > 1e-7 || Math.Abs(y - OffsetY) > 1e-7)
            throw new InvalidOperationException("The hole seed does not match the requested offsets.");
    }

    private static double[]? ReadGaps(IReadOnlyDictionary<string, object> variables, int count)
    {
        // Any key with this prefix switches the plan to per-gap spacing.
        var keys = variables.Keys.Where(k => k.StartsWith("HoleGap", StringComparison.Ordinal)).ToArray();
        if (keys.Length == 0) return null; // uniform spacing.

        // Keep one stable order regardless of the dictionary's key order.
        var ordered = Enumerable.Range(1, count - 1)
            .Select(i => $"HoleGap{i}")
            .ToArray();
        // Extra keys such as HoleGap0 fail here. So does any HoleGap key when the Count is 1.
        if (keys.Length != ordered.Length || ordered.Any(k => !variables.ContainsKey(k)))
            throw new InvalidOperationException($"Asymmetric hole layouts need exactly HoleGap1..{count - 1}.");
        return ordered.Select(k => Millimeters(variables, k)).ToArray();
    }

    private static double Millimeters(IReadOnlyDictionary<string, object> variables, string key)
    {
        // Zero and negative values are rejected.
        double si = Number(variables, key) / 1000.0; if (!(si > 0)) throw new InvalidOperationException($"Hole layout input {key} must be positive."); return si;
    }

    private static double Number(IReadOnlyDictionary<string, object> variables, string key)
    {
        if (!variables.TryGetValue(key, out var value))
            throw new InvalidOperationException($"Missing hole layout input {key}.");
        // Strings are parsed with invariant culture, so the decimal separator is '.'. Format
        // errors from this call propagate unwrapped, except on the PBEnabled path.
        double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        if (!double.IsFinite(number)) throw new InvalidOperationException($"Invalid hole layout input {key}.");
        return number;
    }
}

/// <summary>Hole dimensions taken from a native hole profile, in SI units.</summary>
internal sealed record NativeHoleProfile(double BoreDiameter, double OuterDiameter, double RecessDepth);
