/*
 * Pushes captured option values onto native Hole Wizard features of a part or assembly, then keeps
 * checking that the model still matches them. Apply runs ApplyOne for each operation control.
 * Suppressed features are only recorded. Active ones get a resolved type and end condition, have
 * their standard and applicable dimensions written through the feature definition, are rebuilt,
 * and are kept as AppliedOperation snapshots. ValidateOne compares a snapshot with the live
 * definition and, in physical mode, with the cylinder and cone faces of the rebuilt body; Validate
 * and AcceptPositionLayout reuse it later. Collected aliases and sketch names feed
 * ShouldSkipDimension.
 */
using System.Globalization;
using SyviRa.Core.Operations;
using SyviRa.SwWorker.Models;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SyviRa.SwWorker.Services;

internal sealed class HoleWizardOperationSet
{
    /// <summary>
    /// Type codes bounding the ranges the code checks: 10–13 are non-through counterbore codes,
    /// 14–21 through counterbore codes, 22–24 non-through simple and countersink codes, and 25–30
    /// their through versions. ResolveTypeAndEnd pairs each non-through code with two through codes
    /// inside these ranges.
    /// </summary>
    private const int FirstCounterBore = 10;
    private const int FirstThroughCounterBore = 14;
    private const int LastThroughCounterBore = 21;
    private const int SimpleHole = 22;
    private const int CounterSink = 24;
    private const int SimpleThroughHole = 25;
    private const int ThroughCounterSink = 29;
    private const int LastThroughHole = 30;
    /// <summary>
    /// Type codes for which the MidCounterSink angle and diameter count as applicable; used only
    /// through IsApplicable.
    /// </summary>
    private static readonly int[] MidCounterSinkTypes = [11, 13, 16, 17, 20, 21];

    /// <summary>
    /// Snapshots of the active features that were edited, looked up later by name ignoring case.
    /// </summary>
    private readonly List<AppliedOperation> _operations = [];
    /// <summary>
    /// Features that were suppressed when applied; only name and feature ID are kept, so Validate
    /// can require that they stay suppressed.
    /// </summary>
    private readonly List<(string Name, int Id)> _suppressed = [];
    /// <summary>
    /// Names of sketches under controlled features, compared case-insensitively by
    /// ShouldSkipDimension together with the aliases below.
    /// </summary>
    private readonly HashSet<string> _profileSketches = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _aliases = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True once any control was handled, including suppressed ones that received no edits.
    /// </summary>
    internal bool HasOperations => _operations.Count != 0 || _suppressed.Count != 0;

    /// <summary>
    /// A null customization set, or one with no operations, yields an empty set. A failing control
    /// stops the loop with an exception, and nothing here undoes edits already made for earlier
    /// controls.
    /// </summary>
    internal static HoleWizardOperationSet Apply(ModelDoc2 doc, ModelCustomizations? customizations)
    {
        var result = new HoleWizardOperationSet();
        foreach (var control in customizations?.Operations ?? [])
            result.ApplyOne(doc, control);
        return result;
    }

    /// <summary>
    /// Returns null for features this set does not control and throws for suppressed ones, so
    /// callers can tell uncontrolled from unusable. A controlled feature must still have its
    /// recorded ID and be active before its profile is read. SingleOrDefault throws if the same
    /// name was applied twice.
    /// </summary>
    internal NativeHoleProfile? GetLayoutProfile(ModelDoc2 doc, string featureName)
    {
        if (_suppressed.Any(operation => operation.Name.Equals(featureName, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException($"Hole layout cannot edit suppressed operation '{featureName}'.");
        var applied = _operations.SingleOrDefault(operation => operation.Name.Equals(featureName, StringComparison.OrdinalIgnoreCase));
        if (applied is null) return null;
        var feature = Find(doc, featureName);
        if (feature is null || feature.GetID() != applied.Id || feature.IsSuppressed() ||
            feature.GetDefinition() is not WizardHoleFeatureData2 data)
            throw new InvalidOperationException($"Cannot read the controlled native profile '{featureName}'.");
        return ReadProfile(data);
    }

    /// <summary>
    /// Works in native units (metres and radians, as NativeNumber produces them). Depth is the
    /// counterbore depth or the cone height needed to widen the shaft to the countersink diameter,
    /// whichever is larger. Example: shaft 0.006, countersink 0.010 at angle π/2 gives 0.004 /
    /// (2·tan(π/4)) = 0.002. Mid countersinks widen the maximum but add no depth.
    /// </summary>
    internal static NativeHoleProfile ReadProfile(WizardHoleFeatureData2 data)
    {
        var shaft = IsThrough(data.Type) ? data.ThruHoleDiameter : data.HoleDiameter;
        var maximum = shaft;
        var depth = 0.0;
        if (IsApplicable("CounterBoreDiameter", data.Type, data.EndCondition))
        {
            maximum = Math.Max(maximum, data.CounterBoreDiameter);
            depth = data.CounterBoreDepth;
        }

        if (IsApplicable("CounterSinkDiameter", data.Type, data.EndCondition))
        {
            maximum = Math.Max(maximum, data.CounterSinkDiameter);
            depth = Math.Max(
                depth,
                (data.CounterSinkDiameter - shaft)
                / (2 * Math.Tan(data.CounterSinkAngle / 2)));
        }

        if (IsApplicable("MidCounterSinkDiameter", data.Type, data.EndCondition))
            maximum = Math.Max(maximum, data.MidCounterSinkDiameter);
        return new NativeHoleProfile(shaft, maximum, depth);
    }

    /// <summary>
    /// Uncontrolled names are ignored. A controlled feature must keep its ID, stay active and have
    /// exactly expectedCount sketch points. The refreshed snapshot is physically validated before
    /// it replaces the old one, so a failed check leaves the previous snapshot in place.
    /// allowTrimmedBore turns off the check that some cylinder matches the shaft diameter.
    /// </summary>
    internal void AcceptPositionLayout(
        ModelDoc2 doc,
        string featureName,
        int expectedCount,
        bool allowTrimmedBore = false)
    {
        var index = _operations.FindIndex(operation => operation.Name.Equals(featureName, StringComparison.OrdinalIgnoreCase));
        if (index < 0) return;
        var applied = _operations[index];
        var feature = Find(doc, featureName);
        if (expectedCount < 1 || feature is null || feature.GetID() != applied.Id || feature.IsSuppressed() ||
            feature.GetDefinition() is not WizardHoleFeatureData2 data || data.GetSketchPointCount() != expectedCount)
            throw new InvalidOperationException($"Native hole positions do not match the validated layout for '{featureName}'.");
        var refreshed = applied with { PointCount = expectedCount, AllowTrimmedBore = allowTrimmedBore };
        ValidateOne(doc, refreshed);
        _operations[index] = refreshed;
    }

    /// <summary>
    /// Matches a dimension name by a recorded alias, or by any '@'-separated part after the first
    /// that names a recorded profile sketch. For example, "D1@Sketch4" is skipped when Sketch4 was
    /// recorded. The first part is never compared with sketch names.
    /// </summary>
    internal bool ShouldSkipDimension(string name)
    {
        return _aliases.Contains(name) || name.Split('@').Skip(1).Any(part => _profileSketches.Contains(part));
    }

    /// <summary>
    /// Only parts and assemblies are searched; any other document gives null, which callers report
    /// as a missing or changed feature.
    /// </summary>
    private static Feature? Find(ModelDoc2 doc, string name) => doc switch
    {
        PartDoc part => part.FeatureByName(name) as Feature,
        AssemblyDoc assembly => assembly.FeatureByName(name) as Feature,
        _ => null,
    };

    private void ApplyOne(ModelDoc2 doc, OperationControl control)
    {
        // Option-level validation runs before anything in the model is touched, and all its
        // messages are joined into one exception.
        var validation = OperationOptionsValidator.Validate(control.Options);
        if (validation.Count != 0) throw new InvalidOperationException(string.Join("; ", validation));
        var feature = Find(doc, control.SwName)
            ?? throw new InvalidOperationException($"Captured operation '{control.SwName}' is missing.");
        if (feature.GetTypeName2() != "HoleWzd")
            throw new InvalidOperationException($"Operation '{control.SwName}' must be a native Hole Wizard feature.");

        // A suppressed feature is never edited. Its aliases and ProfileFeature sub-feature names
        // are still recorded so their dimensions are skipped, and Validate later requires it to
        // stay suppressed with the same ID.
        if (feature.IsSuppressed())
        {
            _suppressed.Add((control.SwName, feature.GetID()));
            foreach (var parameter in control.Options.Parameters) _aliases.Add(parameter.Alias);
            for (var subFeature = feature.GetFirstSubFeature() as Feature; subFeature is not null;
                subFeature = subFeature.GetNextSubFeature() as Feature)
            {
                if (subFeature.GetTypeName2() == "ProfileFeature") _profileSketches.Add(subFeature.Name);
            }

            return;
        }

        var data = feature.GetDefinition() as WizardHoleFeatureData2
            ?? throw new InvalidOperationException($"Cannot read native hole definition '{control.SwName}'.");
        // Parameters keyed by exact key; a duplicate key makes ToDictionary throw.
        var values = control.Options.Parameters.ToDictionary(parameter => parameter.Key, StringComparer.Ordinal);

        // Type and end come from supplied parameters when present, otherwise from the live
        // definition. ResolveTypeAndEnd then adjusts whichever of the two was not overridden.
        var type = values.TryGetValue("Type", out var typeParameter) ? Integer(typeParameter) : data.Type;
        var end = values.TryGetValue("EndCondition", out var endParameter) ? Integer(endParameter) : data.EndCondition;
        (type, end) = ResolveTypeAndEnd(
            type,
            end,
            control.OverriddenKeys.Contains("Type"),
            control.OverriddenKeys.Contains("EndCondition"));
        // Only type codes 10–30 with a blind or through-all end pass this point.
        if (type is < FirstCounterBore or > LastThroughHole ||
            end is not ((int)swEndConditions_e.swEndCondBlind or (int)swEndConditions_e.swEndCondThroughAll))
        {
            throw new InvalidOperationException(
                "This release supports round simple, counterbored and countersunk holes with blind or through-all end conditions.");
        }

        // Every alias is recorded, even when its parameter is dropped. Applicable values of type
        // "number" must be above zero after unit conversion. A non-applicable parameter is ignored
        // unless the user overrode it, in which case it is an error.
        foreach (var parameter in values.Values)
        {
            _aliases.Add(parameter.Alias);
            if (IsApplicable(parameter.Key, type, end) && parameter.ValueType == "number" &&
                NativeNumber(parameter) <= 0)
                throw new InvalidOperationException($"Active hole parameter '{parameter.Alias}' must be positive.");
            if (!IsApplicable(parameter.Key, type, end) && control.OverriddenKeys.Contains(parameter.Key))
                throw new InvalidOperationException(
                    $"Parameter '{parameter.Alias}' is not applicable to the requested hole type and end condition.");
        }

        // Sub-feature sketches that contain segments are recorded as profile sketches; empty
        // sketches are not.
        for (var subFeature = feature.GetFirstSubFeature() as Feature; subFeature is not null;
            subFeature = subFeature.GetNextSubFeature() as Feature)
        {
            if (subFeature.GetSpecificFeature2() is Sketch sketch && (sketch.GetSketchSegments() as object[] ?? []).Length != 0)
                _profileSketches.Add(subFeature.Name);
        }

        // ID and point count are captured before the edit, so ValidateOne fails if the edit
        // replaced the feature or changed its positions.
        var featureId = feature.GetID();
        var pointCount = data.GetSketchPointCount();
        var nativeStandard = values.TryGetValue("Standard", out var standardParameter)
            ? Integer(standardParameter) : data.Standard2;
        var nativeFastener = values.TryGetValue("FastenerType", out var fastenerParameter)
            ? Integer(fastenerParameter) : data.FastenerType2;
        var nativeSize = values.TryGetValue("Size", out var sizeParameter) ? sizeParameter.DefaultValue : data.FastenerSize;
        // Size is compared as a string, and standard and fastener as integers. ChangeStandard is
        // called only when one of the three differs from the live definition.
        var standardChanged = nativeStandard != data.Standard2 || nativeFastener != data.FastenerType2 || nativeSize != data.FastenerSize;

        // Selection access is opened before any edit. The finally block releases it only when
        // ModifyDefinition did not succeed, which includes any throw before that call.
        if (!data.AccessSelections(doc, null))
            throw new InvalidOperationException($"Cannot access selections for '{control.SwName}'.");
        var modified = false;
        try
        {
            data.Type = type;
            if (standardChanged && !data.ChangeStandard(nativeStandard, nativeFastener, nativeSize))
                throw new InvalidOperationException($"SolidWorks rejected the standard, fastener or size for '{control.SwName}'.");
            data.EndCondition = end;
            foreach (var parameter in values.Values.Where(parameter => IsApplicable(parameter.Key, type, end)))
            {
                // When the type was overridden, near and far countersink flags the user did not
                // override are not written, leaving whatever the definition holds for the new
                // type.
                var typeWasUserSupplied = control.OverriddenKeys.Contains("Type");
                if (typeWasUserSupplied && parameter.Key is
                    "NearSideCounterSink" or "FarSideCounterSink" &&
                    !control.OverriddenKeys.Contains(parameter.Key)) continue;
                Write(data, parameter);
            }

            if (!feature.ModifyDefinition(data, doc, null)) throw new InvalidOperationException($"SolidWorks rejected the updated hole operation '{control.SwName}'.");
            modified = true;
        }
        finally
        {
            if (!modified) data.ReleaseSelectionAccess();
        }
        // The model is rebuilt before the snapshot is validated against the definition.
        doc.ForceRebuild3(false);
        // The snapshot keeps the same parameters that were written, plus the identity keys that
        // Write skips. Type and EndCondition values are replaced by the resolved ones, so later
        // read-backs compare against what was actually set.
        var readBack = values.Values.Where(parameter =>
            IsApplicable(parameter.Key, type, end) &&
            (!control.OverriddenKeys.Contains("Type") || parameter.Key is not ("NearSideCounterSink" or "FarSideCounterSink") ||
                control.OverriddenKeys.Contains(parameter.Key)))
            .Select(parameter => parameter.Key switch
            {
                "Type" => parameter with { DefaultValue = type.ToString(CultureInfo.InvariantCulture) },
                "EndCondition" => parameter with { DefaultValue = end.ToString(CultureInfo.InvariantCulture) },
                _ => parameter,
            })
            .ToList();
        // Database is kept only when the standard, fastener or size changed, so ValidateOne
        // compares those three only for such features.
        var applied = new AppliedOperation(
            control.SwName,
            featureId,
            pointCount,
            type,
            end,
            readBack,
            standardChanged
                ? (nativeStandard, nativeFastener, nativeSize)
                : null);
        _operations.Add(applied);
        // This first check skips the rebuild-error and face checks; Validate and
        // AcceptPositionLayout run them later.
        ValidateOne(doc, applied, physical: false);
    }

    /// <summary>
    /// Runs the full physical check on every edited feature. It also requires every recorded
    /// suppressed feature to still exist with the same ID and remain suppressed. The first failure
    /// throws.
    /// </summary>
    internal void Validate(ModelDoc2 doc)
    {
        foreach (var operation in _operations) ValidateOne(doc, operation);
        foreach (var (name, id) in _suppressed)
        {
            var feature = Find(doc, name);
            if (feature is null || feature.GetID() != id || !feature.IsSuppressed())
                throw new InvalidOperationException($"Operation '{name}' must remain suppressed.");
        }
    }

    private static void ValidateOne(ModelDoc2 doc, AppliedOperation operation, bool physical = true)
    {
        var feature = Find(doc, operation.Name) ?? throw new InvalidOperationException(
            $"Saved operation '{operation.Name}' is missing.");
        // Identity, type, end condition and sketch point count must match the snapshot exactly.
        if (feature.GetDefinition() is not WizardHoleFeatureData2 data || feature.IsSuppressed() ||
            feature.GetID() != operation.Id || data.Type != operation.Type ||
            data.EndCondition != operation.End || data.GetSketchPointCount() != operation.PointCount)
            throw new InvalidOperationException($"The native identity, type, end condition or hole positions changed unexpectedly for '{operation.Name}'.");

        // Rebuild warnings are tolerated; only an error code that is not a warning fails.
        if (physical && feature.GetErrorCode2(out var isWarning) != 0 && !isWarning)
            throw new InvalidOperationException($"Operation '{operation.Name}' has a rebuild error.");
        if (operation.Database is { } database &&
            (data.Standard2 != database.Standard || data.FastenerType2 != database.Fastener || data.FastenerSize != database.Size))
            throw new InvalidOperationException($"Saved database options differ for '{operation.Name}'.");

        // Booleans must match exactly, and integer or number values must agree within 1e-7 in
        // native units. Parameters of any other value type are not compared here.
        foreach (var parameter in operation.Parameters)
        {
            var value = Read(data, parameter.Key);
            if (parameter.ValueType == "boolean")
            {
                if ((bool)value != Boolean(parameter)) throw new InvalidOperationException($"SolidWorks ignored '{parameter.Alias}'.");
            }
            else if (parameter.ValueType is "integer" or "number")
            {
                var expected = NativeNumber(parameter);
                if (Math.Abs(Convert.ToDouble(value, CultureInfo.InvariantCulture) - expected) > 1e-7)
                    throw new InvalidOperationException($"SolidWorks ignored '{parameter.Alias}'.");
            }
        }

        if (!physical) return;

        // Physical check: cone faces are counted, and each cylinder contributes its radius and a
        // point identifying its axis line.
        var faces = (feature.GetFaces() as object[]) ?? [];
        var radii = new List<double>();
        var centers = new HashSet<(double X, double Y, double Z)>();
        var conicalFaces = 0;
        foreach (var faceObject in faces)
        {
            var face = (Face2)faceObject;
            var surface = (Surface)face.GetSurface();
            if (surface.IsCone()) conicalFaces++;
            if (!surface.IsCylinder()) continue;
            // CylinderParams holds the origin in 0–2, the axis in 3–5 and the radius in 6.
            var values = (double[])surface.CylinderParams;
            radii.Add(values[6]);
            var magnitude = Math.Sqrt(values[3] * values[3] + values[4] * values[4] + values[5] * values[5]);
            if (magnitude < 1e-12) throw new InvalidOperationException("A native hole has an invalid cylinder axis.");
            var x = values[3] / magnitude;
            var y = values[4] / magnitude;
            var z = values[5] / magnitude;
            // Projecting the origin onto the plane through the world origin perpendicular to the
            // axis gives one point per axis line, so coaxial faces merge. Example: axis (0,0,2)
            // and origin (0.01,0.02,0.005) give unit axis (0,0,1), parameter 0.005 and point
            // (0.01,0.02,0). A cylinder on that axis at z = −0.003 lands on the same point.
            // Rounding to 7 places absorbs floating noise.
            var parameter = values[0] * x + values[1] * y + values[2] * z;
            centers.Add((
                Math.Round(values[0] - parameter * x, 7),
                Math.Round(values[1] - parameter * y, 7),
                Math.Round(values[2] - parameter * z, 7)));
        }

        // The diameter is looked up in the snapshot, so it exists only if it was supplied and
        // applicable; when it is absent, the diameter checks are skipped.
        var diameter = operation.Parameters.FirstOrDefault(parameter =>
            parameter.Key == (IsThrough(operation.Type) ? "ThruHoleDiameter" : "HoleDiameter"));
        // The number of distinct axis lines must equal the captured point count.
        if (centers.Count != operation.PointCount)
            throw new InvalidOperationException(
                $"The physical hole axes differ from the captured position count for '{operation.Name}'.");
        // For SimpleThroughHole every cylinder must have the shaft radius. For other types at
        // least one must, unless AllowTrimmedBore is set.
        if (operation.Type == SimpleThroughHole && diameter is not null &&
            radii.Any(radius => Math.Abs(radius - NativeNumber(diameter) / 2) >= 1e-7))
            throw new InvalidOperationException($"The simple through hole '{operation.Name}' contains an unexpected cylindrical recess.");
        if (!operation.AllowTrimmedBore && diameter is not null &&
            !radii.Any(radius => Math.Abs(radius - NativeNumber(diameter) / 2) < 1e-7))
            throw new InvalidOperationException($"The physical hole diameter differs from '{diameter.Alias}'.");
        // A supplied counterbore diameter must appear as the radius of some cylinder.
        var counterbore = operation.Parameters.FirstOrDefault(parameter => parameter.Key == "CounterBoreDiameter");
        if (counterbore is not null &&
            !radii.Any(radius => Math.Abs(radius - NativeNumber(counterbore) / 2) < 1e-7))
            throw new InvalidOperationException($"The physical counterbore differs from '{counterbore.Alias}'.");
        // SimpleThroughHole must have no cone face, while CounterSink and types 29–30 need at
        // least one.
        if (operation.Type == SimpleThroughHole && conicalFaces != 0)
            throw new InvalidOperationException($"The simple hole '{operation.Name}' contains an unexpected conical recess.");
        if (operation.Type is CounterSink or (>= ThroughCounterSink and <= LastThroughHole) &&
            conicalFaces == 0)
            throw new InvalidOperationException($"The countersink '{operation.Name}' is missing its conical face.");
    }

    /// <summary>
    /// When only the type was overridden, the end follows it: through types get through-all, others
    /// get blind. When only the end was overridden, the type moves to its counterpart. Blind to
    /// through doubles the offset, e.g. 11 → 14 + 1·2 = 16 and 23 → 25 + 1·2 = 27. Through to blind
    /// halves it with integer division, so 16 and 17 both give 11. With both or neither overridden
    /// nothing changes, and a contradiction still throws.
    /// </summary>
    internal static (int Type, int End) ResolveTypeAndEnd(
        int type,
        int end,
        bool typeOverridden,
        bool endOverridden)
    {
        if (typeOverridden && !endOverridden)
            end = IsThrough(type) ? (int)swEndConditions_e.swEndCondThroughAll : (int)swEndConditions_e.swEndCondBlind;
        else if (endOverridden && !typeOverridden)
        {
            type = end switch
            {
                (int)swEndConditions_e.swEndCondBlind => type switch
                {
                    >= FirstThroughCounterBore and <= LastThroughCounterBore =>
                        FirstCounterBore + (type - FirstThroughCounterBore) / 2,
                    >= SimpleThroughHole and <= LastThroughHole => SimpleHole + (type - SimpleThroughHole) / 2,
                    _ => type,
                },
                (int)swEndConditions_e.swEndCondThroughAll => type switch
                {
                    >= FirstCounterBore and < FirstThroughCounterBore =>
                        FirstThroughCounterBore + (type - FirstCounterBore) * 2,
                    >= SimpleHole and < SimpleThroughHole => SimpleThroughHole + (type - SimpleHole) * 2,
                    _ => type,
                },
                _ => type,
            };
        }

        if ((end == (int)swEndConditions_e.swEndCondThroughAll) != IsThrough(type))
            throw new InvalidOperationException("The requested Hole Wizard type and end condition contradict each other.");
        return (type, end);
    }

    /// <summary>
    /// Identity keys and the near and far countersink flags are always applicable. Dimension keys
    /// depend on the type range and end condition. Any unknown key is not applicable, so ApplyOne
    /// neither writes it nor keeps it in the snapshot.
    /// </summary>
    internal static bool IsApplicable(string key, int type, int end) => key switch
    {
        "Type" or "Size" or "EndCondition" or "FastenerType" or "Standard" => true,
        "ThruHoleDiameter" => IsThrough(type),
        "ThruHoleDepth" => IsThrough(type) && end != (int)swEndConditions_e.swEndCondThroughAll,
        "HoleDiameter" => !IsThrough(type),
        "HoleDepth" => !IsThrough(type) && end == (int)swEndConditions_e.swEndCondBlind,
        "CounterBoreDepth" or "CounterBoreDiameter" => type >= FirstCounterBore &&
            type <= LastThroughCounterBore,
        "CounterSinkAngle" or "CounterSinkDiameter" => type is CounterSink
            or (>= ThroughCounterSink and <= LastThroughHole),
        "MidCounterSinkAngle" or "MidCounterSinkDiameter" => MidCounterSinkTypes.Contains(type),
        "NearSideCounterSink" or "FarSideCounterSink" => true,
        _ => false,
    };

    /// <summary>
    /// Through types are 14–21 and 25–30.
    /// </summary>
    private static bool IsThrough(int type) => type is >= FirstThroughCounterBore and
        <= LastThroughCounterBore or
        >= SimpleThroughHole and <= LastThroughHole;
    private static bool IsSimple(int type) => type is SimpleHole or SimpleThroughHole;
    /// <summary>
    /// Parsed with invariant culture; a malformed value throws rather than falling back to the live
    /// definition.
    /// </summary>
    private static int Integer(OperationParameter p) => int.Parse(p.DefaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static bool Boolean(OperationParameter p) => bool.Parse(p.DefaultValue);
    /// <summary>
    /// Converts to native units: mm is divided by 1000, degrees become radians, and any other unit
    /// is left unchanged. Example: "6.5" mm gives 0.0065, and "90" deg gives π/2.
    /// </summary>
    private static double NativeNumber(OperationParameter p)
    {
        var value = double.Parse(p.DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture);
        return p.Unit switch
        {
            "mm" => value / 1000.0,
            "deg" => value * Math.PI / 180.0,
            _ => value,
        };
    }

    /// <summary>
    /// Identity keys are skipped because ApplyOne sets them through Type, EndCondition and
    /// ChangeStandard. Booleans are parsed directly, and every other key is converted by
    /// NativeNumber before assignment.
    /// </summary>
    private static void Write(WizardHoleFeatureData2 data, OperationParameter parameter)
    {
        if (parameter.Key is "Type" or "EndCondition" or "Standard" or "FastenerType" or "Size") return;
        if (parameter.Key == "NearSideCounterSink")
        {
            data.NearSideCounterSink = Boolean(parameter);
            return;
        }

        if (parameter.Key == "FarSideCounterSink")
        {
            data.FarSideCounterSink = Boolean(parameter);
            return;
        }

        var value = NativeNumber(parameter);
        switch (parameter.Key)
        {
            case "ThruHoleDiameter": data.ThruHoleDiameter = value; break;
            case "ThruHoleDepth": data.ThruHoleDepth = value; break;
            case "HoleDiameter": data.HoleDiameter = value; break;
            case "HoleDepth": data.HoleDepth = value; break;
            case "CounterBoreDiameter": data.CounterBoreDiameter = value; break;
            case "CounterBoreDepth": data.CounterBoreDepth = value; break;
            case "CounterSinkDiameter": data.CounterSinkDiameter = value; break;
            case "CounterSinkAngle": data.CounterSinkAngle = value; break;
            case "MidCounterSinkDiameter": data.MidCounterSinkDiameter = value; break;
            case "MidCounterSinkAngle": data.MidCounterSinkAngle = value; break;
            default: throw new InvalidOperationException($"Unsupported hole property '{parameter.Key}'.");
        }
    }

    private static object Read(WizardHoleFeatureData2 data, string key) => key switch
    {
        "Type" => data.Type,
        "EndCondition" => data.EndCondition,
        "Standard" => data.Standard2,
        "FastenerType" => data.FastenerType2,
        "Size" => data.FastenerSize,
        "ThruHoleDiameter" => data.ThruHoleDiameter,
        "ThruHoleDepth" => data.ThruHoleDepth,
        "HoleDiameter" => data.HoleDiameter,
        "HoleDepth" => data.HoleDepth,
        "CounterBoreDiameter" => data.CounterBoreDiameter,
        "CounterBoreDepth" => data.CounterBoreDepth,
        "CounterSinkDiameter" => data.CounterSinkDiameter,
        "CounterSinkAngle" => data.CounterSinkAngle,
        "MidCounterSinkDiameter" => data.MidCounterSinkDiameter,
        "MidCounterSinkAngle" => data.MidCounterSinkAngle,
        "NearSideCounterSink" => data.NearSideCounterSink,
        "FarSideCounterSink" => data.FarSideCounterSink,
        _ => throw new InvalidOperationException($"Unsupported hole property '{key}'."),
    };

    /// <summary>
    /// Parameters holds the snapshot list with the resolved type and end. Database is null when the
    /// standard was left unchanged. AllowTrimmedBore is set only through AcceptPositionLayout.
    /// </summary>
    private sealed record AppliedOperation(
        string Name,
        int Id,
        int PointCount,
        int Type,
        int End,
        IReadOnlyList<OperationParameter> Parameters,
        (int Standard, int Fastener, string Size)? Database,
        bool AllowTrimmedBore = false);
}
