/*
 * Two records describe a Fusion design and the native drawings to export from it. The static class
 * turns a list of these sets into JSON and back, using web defaults, and runs one validation on
 * both the read and the write path. Because of that, a list that breaks the rules is neither
 * returned nor written. Copy makes a deep copy by serializing and then deserializing, so it
 * validates twice. Malformed JSON and rule violations both surface as CadConfigurationException.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SyviRa.Core.Cad;

public sealed record FusionDrawingMaster
{
    public string DataFileId { get; init; } = string.Empty;
    public int Version { get; init; }
    public string Name { get; init; } = string.Empty;
    public string OutputName { get; init; } = string.Empty;
}

public sealed record FusionDocumentSet
{
    public string Target { get; init; } = "Part";
    public FusionDocumentReference Design { get; init; } = new();
    public List<FusionDrawingMaster> Drawings { get; init; } = [];
    public string DestinationFolderId { get; init; } = string.Empty;
    public List<string> DrawingOutputFormats { get; init; } = [];
}

public static class FusionDocumentSets
{
    /// <summary>
    /// Web defaults use camelCase names when writing and match names case-insensitively when
    /// reading, so both "dataFileId" and "DataFileId" bind.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static List<FusionDocumentSet> Deserialize(string? json)
    {
        try
        {
            // A null argument becomes "[]", which passes validation and returns an empty list. The
            // JSON literal "null" deserializes to null and reaches the throw instead.
            var sets = JsonSerializer.Deserialize<List<FusionDocumentSet>>(json ?? "[]", Json)
                       ?? throw new CadConfigurationException("Fusion document sets must be an array.");
            Validate(sets);
            return sets;
        }
        catch (JsonException)
        {
            // Only JsonException is translated here. The exception thrown above and those from
            // Validate propagate with their own messages.
            throw new CadConfigurationException("Invalid Fusion document sets JSON.");
        }
    }

    public static string Serialize(IReadOnlyCollection<FusionDocumentSet> sets)
    {
        Validate(sets);
        return JsonSerializer.Serialize(sets, Json);
    }

    /// <summary>
    /// The round trip gives lists that are not shared with the input. It throws if the input fails
    /// validation.
    /// </summary>
    public static List<FusionDocumentSet> Copy(this IReadOnlyCollection<FusionDocumentSet> sets) =>
        Deserialize(Serialize(sets));

    public static void Validate(IReadOnlyCollection<FusionDocumentSet>? sets)
    {
        // A null collection or more than two sets fails. An empty collection passes.
        if (sets is null || sets.Count > 2)
        {
            throw new CadConfigurationException("Fusion supports at most one document set for Part and one for Assembly.");
        }

        var targets = new HashSet<string>(StringComparer.Ordinal);
        foreach (var set in sets)
        {
            // The target must be exactly "Part" or "Assembly" with case sensitive, and each may
            // appear once. For example, a second "Part" set fails when Add returns false.
            if (set is null || set.Target is not ("Part" or "Assembly") || !targets.Add(set.Target))
            {
                throw new CadConfigurationException("Fusion document sets require distinct Part or Assembly targets.");
            }

            if (set.Design is null || !FileId(set.Design.DataFileId) ||
                set.Design.Version < 1 || !Name(set.Design.Name))
            {
                throw new CadConfigurationException("Select a saved, versioned Fusion design for each document set.");
            }

            // The folder id is 1 to 200 letters, digits, underscores or hyphens. The \z anchor
            // rejects a trailing newline, which $ would allow.
            if (set.DestinationFolderId is null ||
                !Regex.IsMatch(set.DestinationFolderId, "^urn:adsk\\.wipprod:fs\\.folder:co\\.[A-Za-z0-9_-]{1,200}\\z"))
            {
                throw new CadConfigurationException("Select a valid Fusion destination folder.");
            }

            if (set.Drawings is null || set.Drawings.Count is < 1 or > 20)
            {
                throw new CadConfigurationException("Select between one and twenty native drawings for each Fusion design.");
            }

            var drawingIds = new HashSet<string>(StringComparer.Ordinal);
            // Names and output names collide regardless of case, so "Sheet1" and "sheet1" clash.
            // File ids are compared ordinally.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var outputs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var drawing in set.Drawings)
            {
                // A drawing may not reuse the design's own file id. The Add calls run only after
                // the field checks pass, because || short-circuits.
                if (drawing is null || !FileId(drawing.DataFileId) || drawing.DataFileId == set.Design.DataFileId ||
                    drawing.Version < 1 || !Name(drawing.Name) || !OutputName(drawing.OutputName) ||
                    !drawingIds.Add(drawing.DataFileId) || !names.Add(drawing.Name) ||
                    !outputs.Add(drawing.OutputName))
                {
                    throw new CadConfigurationException("Fusion drawings require distinct saved files, names and safe output names.");
                }
            }

            // An empty format list passes. ["PDF","PDF"] fails because its distinct count of 1
            // differs from its count of 2.
            if (set.DrawingOutputFormats is null || set.DrawingOutputFormats.Count > 2 ||
                set.DrawingOutputFormats.Any(f => f is not ("PDF" or "DWG")) ||
                set.DrawingOutputFormats.Distinct(StringComparer.Ordinal).Count() !=
                set.DrawingOutputFormats.Count)
            {
                throw new CadConfigurationException("Fusion drawing export formats must be distinct PDF and/or DWG.");
            }
        }
    }

    private static bool FileId(string? id) =>
        id is not null && Regex.IsMatch(id, "^urn:adsk\\.wipprod:dm\\.lineage:[A-Za-z0-9_-]{1,200}\\z");

    /// <summary>
    /// A name is 1 to 200 characters, with no surrounding whitespace and no control characters.
    /// </summary>
    private static bool Name(string? name) =>
        name is { Length: > 0 and <= 200 } && name == name.Trim() && !name.Any(char.IsControl);

    /// <summary>
    /// An output name starts with a letter or digit and has at most 50 characters. Reserved device
    /// names such as "con" or "Com1" are rejected in any case.
    /// </summary>
    private static bool OutputName(string? name) =>
        name is not null && Regex.IsMatch(name, "^[A-Za-z0-9][A-Za-z0-9_-]{0,49}\\z") &&
        !Regex.IsMatch(name, "^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$", RegexOptions.IgnoreCase);
}
