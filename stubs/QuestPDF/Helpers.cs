// A small stand-in for the QuestPDF API surface that this project calls, rendering through
// SkiaSharp/Svg.Skia. Only the members the project's code uses are here.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

/// <summary>ISO 216 sizes in points (millimetres × 72 / 25.4), portrait.</summary>
public static class PageSizes
{
    public static readonly PageSize A3 = new(841.89f, 1190.55f);
    public static readonly PageSize A4 = new(595.28f, 841.89f);
}

public static class Colors
{
    public const string White = "#FFFFFF";
}
