/*
 * Immutable drawing element describing an arrow by its tip point and a direction in degrees.
 */
namespace SyviRa.Documents.Models.Drawing;

public sealed record DrawingArrow(
    DrawingPoint Tip,
    double DirectionDegrees) : DrawingElement;
