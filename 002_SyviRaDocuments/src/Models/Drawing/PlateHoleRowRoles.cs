/*
 * String role keys for the measurements of a plate with a row of holes, split into a Required list
 * of eleven and an Optional list of four; every constant appears in exactly one list.
 */
namespace SyviRa.Documents.Models.Drawing;

public static class PlateHoleRowRoles
{
    public const string Length = "length";
    public const string Width = "width";
    public const string Thickness = "thickness";
    public const string FirstX = "firstX";
    public const string HoleY = "holeY";
    public const string HoleSpacing = "holeSpacing";
    public const string HoleCount = "holeCount";
    public const string CounterboreDiameter = "counterboreDiameter";
    public const string CounterboreDepth = "counterboreDepth";
    public const string BevelHeight = "bevelHeight";
    public const string BevelAngle = "bevelAngle";
    public const string SquareSide = "squareSide";
    public const string HoleDiameter = "holeDiameter";
    public const string TransitionDiameter = "transitionDiameter";
    public const string CountersinkAngle = "countersinkAngle";

    /// <summary>
    /// Keys are camelCase strings taken as written; a new role constant must also be put in one of
    /// these lists, or code that enumerates them will never see it.
    /// </summary>
    public static readonly IReadOnlyList<string> Required =
    [
        Length,
        Width,
        Thickness,
        FirstX,
        HoleY,
        HoleSpacing,
        HoleCount,
        CounterboreDiameter,
        CounterboreDepth,
        BevelHeight,
        BevelAngle
    ];

    /// <summary>
    /// The four roles outside Required; only list membership separates them, since the constants
    /// themselves carry no flag or default.
    /// </summary>
    public static readonly IReadOnlyList<string> Optional =
    [
        SquareSide,
        HoleDiameter,
        TransitionDiameter,
        CountersinkAngle
    ];
}
