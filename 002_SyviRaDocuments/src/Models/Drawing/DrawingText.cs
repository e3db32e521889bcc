/*
 * Immutable text element placed at a point with a size and an anchor, unrotated unless an angle in
 * degrees is given.
 */
namespace SyviRa.Documents.Models.Drawing;

public sealed record DrawingText(
    DrawingPoint Position,
    string Text,
    double Size,
    DrawingTextAnchor Anchor,
    double RotationDegrees = 0) : DrawingElement;
