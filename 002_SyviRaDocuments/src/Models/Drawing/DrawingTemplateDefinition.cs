/*
 * Mutable template description with a kind string, named string variables and an optional title
 * block; Kind and Variables start non-null, while TitleBlock stays null until set.
 */
namespace SyviRa.Documents.Models.Drawing;

public sealed class DrawingTemplateDefinition
{
    public string Kind { get; set; } = string.Empty;

    public Dictionary<string, string> Variables { get; set; } = [];

    public DrawingTitleBlockDefinition? TitleBlock { get; set; }
}
