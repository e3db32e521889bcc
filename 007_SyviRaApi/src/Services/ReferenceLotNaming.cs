using System.Text.Json;
using System.Text.RegularExpressions;
using SyviRa.Api.Localization;

namespace SyviRa.Api.Services;

/// <summary>
/// Naming of a model instance for projects that name by reference and lot
/// (<c>Project.NameByReferenceAndLot</c>): the code is the reference the configurator sends in
/// <c>__reference</c>, then the lot. The code also names the generated files.
/// </summary>
public static class ReferenceLotNaming
{
    public const string ReferenceInput = "__reference";

    /// <summary>Leaves room for the suffixes and extensions of the generated files within a 255-character file name.</summary>
    public const int MaxCodeLength = 200;

    private static readonly Regex Allowed = new("^[A-Za-z0-9._-]+$", RegexOptions.CultureInvariant);

    /// <summary>The reference sent among the inputs, trimmed; null when it is missing, blank or not text.</summary>
    public static string? Reference(Dictionary<string, object> inputs)
    {
        if (!inputs.TryGetValue(ReferenceInput, out var value)) return null;
        var text = value is JsonElement { ValueKind: JsonValueKind.String } element ? element.GetString() : value as string;
        return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
    }

    /// <summary>
    /// The code "reference_lot". When it cannot be formed, <paramref name="naming"/> holds the reason
    /// (a catalogue message) and the code is empty.
    /// </summary>
    public static string Code(string? reference, string? lot, out string? naming)
    {
        naming = reference is null ? ApiTexts.LotReferenceMissing.Original()
            : !Allowed.IsMatch(reference) ? ApiTexts.LotReferenceInvalid.Original(reference)
            : lot is null ? ApiTexts.LotCustomerMissing.Original()
            : reference.Length + 1 + lot.Length > MaxCodeLength ? ApiTexts.LotReferenceTooLong.Original(reference)
            : null;
        return naming is null ? $"{reference}_{lot}" : string.Empty;
    }
}
