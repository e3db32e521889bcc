// A small stand-in for the QuestPDF API surface that this project calls, rendering through
// SkiaSharp/Svg.Skia. Only the members the project's code uses are here.
namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community,
}

/// <summary>The document information written into the PDF.</summary>
public sealed class DocumentMetadata
{
    public string? Title { get; set; }
    public string? Creator { get; set; }
}

/// <summary>A page size in PDF points (1/72 inch).</summary>
public readonly record struct PageSize(float Width, float Height)
{
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

public interface IDocumentContainer
{
    void Page(Action<Fluent.PageDescriptor> handler);
}

public interface IContainer
{
    Fluent.SvgImageDescriptor Svg(string svg);
}
