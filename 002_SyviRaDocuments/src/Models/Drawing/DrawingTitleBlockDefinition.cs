/*
 * Title block template made of SVG markup plus fields keyed by name; each field can carry literal
 * text, a variable name or a source key, all nullable and set independently.
 */
namespace SyviRa.Documents.Models.Drawing;

public sealed class DrawingTitleBlockDefinition
{
    public string Svg { get; set; } = string.Empty;

    public Dictionary<string, DrawingFieldDefinition> Fields { get; set; } = [];
}

public sealed class DrawingFieldDefinition
{
    public string? Text { get; set; }

    public string? Variable { get; set; }

    public string? Source { get; set; }
}
