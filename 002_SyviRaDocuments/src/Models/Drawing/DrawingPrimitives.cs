namespace SyviRa.Documents.Models.Drawing;

/// <summary>A point on the sheet: X grows rightwards, Y grows downwards (sheet space).</summary>
public readonly record struct DrawingPoint(double X, double Y);

/// <summary>An axis-aligned rectangle. Width and height are exclusive extents.</summary>
public readonly record struct DrawingRect(double Left, double Top, double Right, double Bottom)
{
    /// <summary>
    /// Neither extent is clamped, so a rectangle with Right less than Left has a negative width.
    /// </summary>
    public double Width => Right - Left;
    public double Height => Bottom - Top;

    /// <summary>True when the rectangles overlap in both axes (touching edges do not count).</summary>
    public bool Intersects(DrawingRect other) =>
        Left < other.Right && other.Left < Right && Top < other.Bottom && other.Top < Bottom;

    /// <summary>
    /// Edges may coincide, so a rectangle contains itself.
    /// </summary>
    public bool Contains(DrawingRect other) =>
        other.Left >= Left && other.Right <= Right && other.Top >= Top && other.Bottom <= Bottom;
}

/// <summary>
/// A plot scale: its factor and its label.
/// </summary>
public sealed record DrawingScale(double Factor, string Label)
{
    /// <summary>The recognised physical scales, largest first.</summary>
    public static readonly IReadOnlyList<DrawingScale> Standard =
    [
        new(1, "1:1"), new(0.5, "1:2"), new(0.4, "1:2.5"), new(0.2, "1:5"),
        new(0.1, "1:10"), new(0.05, "1:20"), new(0.04, "1:25"), new(0.02, "1:50"),
    ];
}

/// <summary>
/// One drawn element.
/// </summary>
public abstract record DrawingElement { }
