using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using SyviRa.Documents.Models.Drawing;

namespace SyviRa.Documents.Services.Drawing;

/// <summary>
/// Reads and checks a drawing template's JSON definition, and writes it back in its normal form.
/// </summary>
/// <remarks>
/// The JSON has a <c>kind</c>, a <c>variables</c> map from role to variable name and an optional
/// <c>titleBlock</c> with its <c>svg</c> and <c>fields</c>, each field holding exactly one of
/// <c>text</c>, <c>variable</c> or <c>source</c>. Every problem found is reported, each as one
/// English sentence the API translates.
/// </remarks>
public static partial class DrawingTemplateReader
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    private static readonly string[] Kinds = [DrawingKinds.PlateHoleRow];

    [GeneratedRegex("^[A-Za-z0-9_.-]+$")]
    private static partial Regex FieldNamePattern();

    /// <summary>The definition, or null with the reasons in <paramref name="errors"/>.</summary>
    public static DrawingTemplateDefinition? Read(string json, out IReadOnlyList<string> errors)
    {
        var problems = new List<string>();
        errors = problems;
        if (string.IsNullOrWhiteSpace(json))
        {
            problems.Add("A drawing template needs TemplateContent with its JSON definition.");
            return null;
        }

        DrawingTemplateDefinition? definition;
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                problems.Add("TemplateContent is not a valid drawing definition: expected a JSON object.");
                return null;
            }

            definition = document.RootElement.Deserialize<DrawingTemplateDefinition>(Options);
        }
        catch (JsonException ex)
        {
            problems.Add($"TemplateContent is not a valid drawing definition: {ex.Message}");
            return null;
        }

        // An explicit null for a map reads as an empty one.
        definition!.Variables ??= [];
        if (!Kinds.Contains(definition.Kind, StringComparer.Ordinal))
        {
            problems.Add($"Unsupported drawing kind '{definition.Kind}'. Supported kinds: {string.Join(", ", Kinds)}.");
        }

        var known = PlateHoleRowRoles.Required.Concat(PlateHoleRowRoles.Optional).ToList();
        foreach (var (role, variable) in definition.Variables)
        {
            if (!known.Contains(role, StringComparer.Ordinal))
            {
                problems.Add($"Unknown variable role '{role}'. Known roles: {string.Join(", ", known)}.");
            }
            else if (string.IsNullOrWhiteSpace(variable))
            {
                problems.Add($"Role '{role}' must name a SyviRa variable.");
            }
        }

        problems.AddRange(PlateHoleRowRoles.Required
            .Where(role => !definition.Variables.ContainsKey(role))
            .Select(role => $"Missing variable for required role '{role}'."));

        if (definition.TitleBlock is { } titleBlock)
        {
            if (string.IsNullOrWhiteSpace(titleBlock.Svg))
            {
                problems.Add("titleBlock.svg is required when a title block is given.");
            }

            titleBlock.Fields ??= [];
            foreach (var (name, field) in titleBlock.Fields)
            {
                var given = new[] { field?.Text, field?.Variable, field?.Source }.Count(v => v != null);
                if (!FieldNamePattern().IsMatch(name))
                {
                    problems.Add($"Title block field '{name}' must use letters, digits, '_', '.' or '-' (it matches the <{name}> placeholder).");
                }
                else if (given != 1)
                {
                    problems.Add($"Title block field '{name}' must have exactly one of 'text', 'variable' or 'source'.");
                }
                else if (field!.Variable != null && string.IsNullOrWhiteSpace(field.Variable))
                {
                    problems.Add($"Title block field '{name}' has an empty 'variable'.");
                }
                else if (field.Source != null && !DrawingFieldSources.All.Contains(field.Source, StringComparer.Ordinal))
                {
                    problems.Add($"Title block field '{name}' has unknown source '{field.Source}'. Known sources: {string.Join(", ", DrawingFieldSources.All)}.");
                }
            }
        }

        return problems.Count == 0 ? definition : null;
    }

    /// <summary>The definition as stored: camel-case names, and no null members.</summary>
    public static string Serialize(DrawingTemplateDefinition definition) =>
        JsonSerializer.Serialize(definition, Options);
}
