/*
 * Immutable drawing element for a circle around a center point, drawn with a stroke.
 */
namespace SyviRa.Documents.Models.Drawing;

public sealed record DrawingCircle(
    DrawingPoint Center,
    double Radius,
    DrawingStroke Stroke) : DrawingElement;
