// Shared by the stand-ins for the SolidCraft command line and the Fusion bridge (stubs/FusionBridge links this file).
// A model of either is a document in the SolidWorks stand-in's plain form (SolidWorks.Interop.StandIn.DocumentFile,
// JSON); a parameter is the dimension of that name in any of its features; an export is a text file with what the
// document holds, as the SolidWorks stand-in writes its exports. Not a CAD kernel and not a CAD format.
using System.Globalization;
using SolidWorks.Interop.StandIn;

namespace SyviRa.Stubs.NativeCad;

public static class NativeDocument
{
    /// <summary>Every dimension of the document (its features and their children) with the feature that holds it.</summary>
    public static IEnumerable<(FeatureData Feature, string Name)> Dimensions(DocumentFile document)
    {
        static IEnumerable<FeatureData> All(IEnumerable<FeatureData> features) =>
            features.SelectMany(feature => All(feature.Children).Prepend(feature));
        return All(document.Features).SelectMany(feature => feature.Dimensions.Keys.Select(name => (feature, name)));
    }

    /// <summary>
    /// Sets the parameter <paramref name="name"/> to <paramref name="value"/> given in <paramref name="unit"/>
    /// (mm, cm, m, in for a length; deg, rad for an angle; empty for the document's own units).
    /// </summary>
    public static void Apply(DocumentFile document, string name, double value, string unit)
    {
        var matches = Dimensions(document).Where(d => d.Name == name).ToList();
        if (matches.Count != 1)
        {
            throw new InvalidOperationException(matches.Count == 0
                ? $"the model has no parameter '{name}'"
                : $"the model has {matches.Count} parameters named '{name}'");
        }

        var (feature, key) = matches[0];
        var angle = feature.Angular.Contains(key);
        double? factor = (unit ?? string.Empty, angle) switch
        {
            ("", _) => 1,
            ("mm", false) => 0.001,
            ("cm", false) => 0.01,
            ("m", false) => 1,
            ("in", false) => 0.0254,
            ("deg", true) => Math.PI / 180,
            ("rad", true) => 1,
            _ => null,
        };
        if (factor is null || !double.IsFinite(value))
        {
            throw new InvalidOperationException(
                $"parameter '{name}' is {(angle ? "an angle" : "a length")} and cannot take {value.ToString(CultureInfo.InvariantCulture)} {unit}");
        }

        feature.Dimensions[key] = value * factor.Value;
    }

    /// <summary>Writes an export of <paramref name="documents"/> (the first is the one exported) to <paramref name="path"/>.</summary>
    public static void Export(string standIn, string path, string source, params DocumentFile[] documents)
    {
        var lines = new List<string>
        {
            $"{standIn} export (not a CAD file)",
            $"Format: {Path.GetExtension(path).TrimStart('.').ToUpperInvariant()}",
            $"Source: {source}",
        };
        lines.AddRange(documents.Select(document => document.ToJson()));
        File.WriteAllLines(path, lines);
    }
}
