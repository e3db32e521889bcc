/*
 * Immutable run of points drawn with one stroke, plus a flag saying whether the shape is closed.
 */
namespace SyviRa.Documents.Models.Drawing;

public sealed record DrawingPolyline(
    IReadOnlyList<DrawingPoint> Points,
    DrawingStroke Stroke,
    bool Closed) : DrawingElement;
