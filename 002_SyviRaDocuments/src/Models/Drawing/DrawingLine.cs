/*
 * Immutable straight segment between two points with a stroke, drawn continuous unless another
 * line type is passed.
 */
namespace SyviRa.Documents.Models.Drawing;

public sealed record DrawingLine(
    DrawingPoint From,
    DrawingPoint To,
    DrawingStroke Stroke,
    DrawingLineType Type = DrawingLineType.Continuous) : DrawingElement;
