/*
 * Translates a JSON object of export options into SolidWorks integer and toggle user preferences
 * for one export format, and records whatever it could not apply. Resolve parses the JSON into a
 * case-insensitive key map and then runs the local Int and Tog helpers for the keys that format
 * supports. Each helper removes its key from the shared map and adds either a preference or an
 * "key=raw" entry to the shared result lists. Whatever keys remain after the format switch are
 * added to Ignored by name, so the switch must run before that copy.
 */
using System.Text.Json;
using SolidWorks.Interop.swconst;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Preferencias de SolidWorks resueltas para exportar un formato.
/// </summary>
public sealed record FormatExportPreferences
{
    /// <summary>Preferencias enteras (unidades, calidad, versión, representación).</summary>
    public IReadOnlyList<(swUserPreferenceIntegerValue_e Pref, int Value)> Integers { get; init; }
        = Array.Empty<(swUserPreferenceIntegerValue_e, int)>();

    /// <summary>Preferencias lógicas (incluir apariencias, formato binario).</summary>
    public IReadOnlyList<(swUserPreferenceToggle_e Pref, bool Value)> Toggles { get; init; }
        = Array.Empty<(swUserPreferenceToggle_e, bool)>();

    /// <summary>Claves de OptionsJson sin aplicar (no se reconocieron, valor inválido o el formato no las respalda).</summary>
    public IReadOnlyList<string> Ignored { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Only Integers and Toggles are checked, so a result that holds nothing but Ignored entries
    /// still counts as empty.
    /// </summary>
    public bool IsEmpty => Integers.Count == 0 && Toggles.Count == 0;
}

/// <summary>
/// Traduce ExportOptions.OptionsJson (modelo común) a preferencias de SolidWorks.
/// Las claves no reconocidas se ignoran.
/// </summary>
public static class FormatExportOptions {
    /// <summary>Resuelve OptionsJson según el formato (base de exportación). Nunca lanza.</summary>
    public static FormatExportPreferences Resolve(string format, string? optionsJson) {
        string? t = optionsJson?.Trim();
        // Null, blank, "{}" and "null" input return an empty result with no ignored keys, and no
        // parsing is attempted.
        if (string.IsNullOrEmpty(t) || t == "{}" || t == "null") {
            return new FormatExportPreferences();
        }

        Dictionary<string, JsonElement> o;
        List<(swUserPreferenceIntegerValue_e, int)> ints = new();
        List<(swUserPreferenceToggle_e, bool)> toggles = new();
        List<string> ign = new();

        try {
            var parsed = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(t);
            // Copying into an OrdinalIgnoreCase dictionary lets keys such as "AP" or "Binary"
            // match the lowercase names used below; a null deserialization result becomes an empty
            // map.
            o = new Dictionary<string, JsonElement>(parsed ?? new Dictionary<string, JsonElement>(),
                StringComparer.OrdinalIgnoreCase);
        }
        catch (JsonException) {
            // Malformed JSON, or JSON that is not an object, gives one marker entry in Ignored and
            // no preferences instead of an exception.
            return new FormatExportPreferences { Ignored = new[] { "<OptionsJson no es JSON válido>" } };
        }

        // The format is trimmed and upper-cased, and null is treated as empty; a format that no
        // case matches applies nothing, so every key ends up in Ignored.
        switch ((format ?? string.Empty).Trim().ToUpperInvariant()) {
            case "STEP":
                Int("ap", v => {
                    int? i = AsInt(v);
                    // Only 203, 214 and 242 pass, and the number itself is stored: "ap": "214"
                    // gives 214, while "ap": 209 is recorded as "ap=209".
                    return i is 203 or 214 or 242 ? i : null;
                }, swUserPreferenceIntegerValue_e.swStepAP);
                Tog("appearances", swUserPreferenceToggle_e.swExportStepIncludeAppearance);
                break;
            case "STL":
                // A JSON number passes through AsString as raw text, such as "10", which no unit
                // name matches, so it is ignored.
                Int("units", v => StlUnit(AsString(v)), swUserPreferenceIntegerValue_e.swExportStlUnits);
                Int("quality", v => StlQuality(AsString(v)), swUserPreferenceIntegerValue_e.swSTLQuality);
                Tog("binary", swUserPreferenceToggle_e.swSTLBinaryFormat);
                break;
            case "DXF":
                Int("version", v => DxfVersion(AsString(v)), swUserPreferenceIntegerValue_e.swDxfVersion);
                break;
            case "IGES":
                Int("representation", v => IgesRepresentation(AsString(v)),
                    swUserPreferenceIntegerValue_e.swIgesOutputAs);
                break;
            case "PARASOLID":
                Int("version", v => ParasolidVersion(AsString(v)),
                    swUserPreferenceIntegerValue_e.swParasolidOutputVersionForSaveAs);
                break;
        }

        // Claves desconocidas para este formato (o sobrantes) -> Ignored
        ign.AddRange(o.Keys);

        // Integers and Toggles follow the order in which the helpers are called, not the order of
        // the keys in the JSON.
        return new FormatExportPreferences { Integers = ints, Toggles = toggles, Ignored = ign };

        // ---------------- helpers locales ----------------

        static int? AsInt(JsonElement v) =>
            v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i :
            v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), out int j) ? j : null;

        // Accepts JSON true/false or strings that bool.TryParse reads, such as "True"; 1 and 0
        // give null.
        static bool? AsBool(JsonElement v) =>
            v.ValueKind == JsonValueKind.True ? true :
            v.ValueKind == JsonValueKind.False ? false :
            v.ValueKind == JsonValueKind.String && bool.TryParse(v.GetString(), out bool b) ? b : null;

        // Numbers come back as their raw text, so "version": 2018 becomes "2018"; that does not
        // match DXF "R2018", but ParasolidVersion can use it.
        static string? AsString(JsonElement v) =>
            v.ValueKind == JsonValueKind.String ? v.GetString() :
            v.ValueKind == JsonValueKind.Number ? v.GetRawText() : null;

        static string Raw(JsonElement v) => v.GetRawText();

        static int? StlUnit(string? s) => s?.Trim().ToLowerInvariant() switch {
            "mm" or "millimeter" or "millimeters" => (int)swLengthUnit_e.swMM,
            "cm" or "centimeter" or "centimeters" => (int)swLengthUnit_e.swCM,
            "m" or "meter" or "meters" => (int)swLengthUnit_e.swMETER,
            "in" or "inches" or "inch" => (int)swLengthUnit_e.swINCHES,
            "ft" or "foot" or "feet" => (int)swLengthUnit_e.swFEET,
            _ => null
        };

        static int? StlQuality(string? s) => s?.Trim().ToLowerInvariant() switch {
            "coarse" => (int)swSTLQuality_e.swSTLQuality_Coarse,
            "fine" => (int)swSTLQuality_e.swSTLQuality_Fine,
            "custom" => (int)swSTLQuality_e.swSTLQuality_Custom,
            _ => null
        };

        static int? DxfVersion(string? s) => s?.Trim().ToUpperInvariant() switch {
            "R12" => (int)swDxfFormat_e.swDxfFormat_R12,
            "R13" => (int)swDxfFormat_e.swDxfFormat_R13,
            "R14" => (int)swDxfFormat_e.swDxfFormat_R14,
            "R2000" => (int)swDxfFormat_e.swDxfFormat_R2000,
            "R2004" => (int)swDxfFormat_e.swDxfFormat_R2004,
            "R2007" => (int)swDxfFormat_e.swDxfFormat_R2007,
            "R2010" => (int)swDxfFormat_e.swDxfFormat_R2010,
            "R2013" => (int)swDxfFormat_e.swDxfFormat_R2013,
            "R2018" => (int)swDxfFormat_e.swDxfFormat_R2018,
            _ => null
        };

        static int? IgesRepresentation(string? s) => s?.Trim().ToLowerInvariant() switch {
            "trimmed" or "surface" or "surfaces" => (int)swIGESRepresentation_e.swIGESRepresentationTrimmed,
            "wireframe" or "curves" => (int)swIGESRepresentation_e.swIGESRepresentationCurves,
            "both" or "trimmedandcurves" => (int)swIGESRepresentation_e.swIGESRepresentationTrimmedAndCurved,
            "brep" or "solid" => (int)swIGESRepresentation_e.swIGESRepresentationBREP,
            "bounded" => (int)swIGESRepresentation_e.swIGESRepresentationBounded,
            _ => null
        };

        static int? ParasolidVersion(string? s) {
            string? p = s?.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(p)) {
                return null;
            }
            if (p == "latest") {
                return (int)swParasolidOutputVersion_e.swParasolidOutputVersion_Latest;
            }
            // Keeps only the digits and forms an enum member name, so "v30" or 30 becomes
            // "swParasolidOutputVersion_30"; if that name is not a member, or there are no digits,
            // the result is null.
            string digits = new string(p.Where(char.IsDigit).ToArray());
            string name = "swParasolidOutputVersion_" + digits;
            return Enum.TryParse(name, out swParasolidOutputVersion_e v) ? (int)v : null;
        }

        void Int(string key, Func<JsonElement, int?> map, swUserPreferenceIntegerValue_e pref) {
            // Removing the key keeps it out of the leftover copy at the end, so a key that is
            // present but cannot be mapped is reported once, as key=raw text.
            if (!o.Remove(key, out JsonElement v)) {
                return;
            }
            if (map(v) is int i) {
                ints.Add((pref, i));
            }
            else {
                ign.Add(key + "=" + Raw(v));
            }
        }

        // Follows the same remove-then-record pattern as Int, with AsBool as the fixed mapper.
        void Tog(string key, swUserPreferenceToggle_e toggle) {
            if (!o.Remove(key, out JsonElement v)) {
                return;
            }
            if (AsBool(v) is bool b) {
                toggles.Add((toggle, b));
            }
            else {
                ign.Add(key + "=" + Raw(v));
            }
        }
    }
}
