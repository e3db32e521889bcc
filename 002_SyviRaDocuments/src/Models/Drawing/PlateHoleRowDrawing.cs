namespace SyviRa.Documents.Models.Drawing;

/// <summary>
/// The built drawing of a plate with a row of holes: its scales, view areas, hole positions,
/// dimensions and elements.
/// </summary>
public sealed class PlateHoleRowDrawing
{
    /// <summary>The mm-to-sheet-unit scale the plan view is drawn at.</summary>
    public required DrawingScale PlanScale { get; init; }

    /// <summary>The mm-to-sheet-unit scale the section view is drawn at.</summary>
    public required DrawingScale SectionScale { get; init; }

    /// <summary>The plate's whole footprint in the plan view.</summary>
    public required DrawingRect PlanOutline { get; init; }

    /// <summary>The area set aside for the plan view.</summary>
    public required DrawingRect PlanArea { get; init; }

    /// <summary>The area set aside for the section view.</summary>
    public required DrawingRect SectionArea { get; init; }

    /// <summary>The horizontal position of each hole's centre along the length, in millimetres.</summary>
    public required IReadOnlyList<double> HoleCenters { get; init; }

    /// <summary>Each hole's centre on the sheet, in sheet units, in the same order as <see cref="HoleCenters"/>.</summary>
    public required IReadOnlyList<DrawingPoint> HoleCentersOnSheet { get; init; }

    /// <summary>The label of the section view.</summary>
    public required string SectionLabel { get; init; }

    /// <summary>Every dimension on the drawing.</summary>
    public required IReadOnlyList<DrawingDimension> Dimensions { get; init; }

    /// <summary>Every element on the drawing.</summary>
    public required IReadOnlyList<DrawingElement> Elements { get; init; }

    /// <summary>The dimensions whose id starts with <c>chain:</c>.</summary>
    public IReadOnlyList<DrawingDimension> Chain
        => Dimensions.Where(d => d.Id.StartsWith("chain:", StringComparison.Ordinal)).ToList();

    /// <summary>Looks this drawing's <see cref="Dimensions"/> up by <see cref="DrawingDimension.Id"/>.</summary>
    /// <remarks>Throws <see cref="InvalidOperationException"/> when no dimension, or more than one, has the id.</remarks>
    public DrawingDimension Dimension(string id) => Dimensions.Single(d => d.Id == id);
}
