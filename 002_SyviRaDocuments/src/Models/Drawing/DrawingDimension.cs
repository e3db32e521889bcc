/*
 * Immutable record pairing a dimension id with a numeric value and display text; unlike the shape
 * records, it has no base type.
 */
namespace SyviRa.Documents.Models.Drawing
{
    public sealed record DrawingDimension(
    string Id,
    double Value,
    string Text);
}
