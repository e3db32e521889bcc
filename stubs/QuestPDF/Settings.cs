// A small stand-in for the QuestPDF API surface that this project calls, rendering through
// SkiaSharp/Svg.Skia. Only the members the project's code uses are here.
using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>Library-wide settings; a licence type must be declared before a document is generated.</summary>
public static class Settings
{
    public static LicenseType? License { get; set; }
}
