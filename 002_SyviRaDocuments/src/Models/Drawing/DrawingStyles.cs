namespace SyviRa.Documents.Models.Drawing;

/// <summary>Line weight classes.</summary>
public enum DrawingStroke
{
    /// <summary>
    /// Ordered by weight class, not by drawing order.
    /// </summary>
    Visible,
    Thin,
    Hatch,
}

/// <summary>
/// Line types applied per entity.
/// </summary>
public enum DrawingLineType
{
    Continuous,
    Hidden,
    Center,
}

public enum DrawingTextAnchor
{
    Start,
    Middle,
    End,
}
