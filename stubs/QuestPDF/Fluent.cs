// A small stand-in for the QuestPDF API surface that this project calls, rendering through
// SkiaSharp/Svg.Skia. Each page holds one SVG, scaled into its content area, and the
// pages are written with Skia's PDF backend.
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace QuestPDF.Fluent;

public sealed class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> _pages = [];
    private DocumentMetadata _metadata = new();

    private Document()
    {
    }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    void IDocumentContainer.Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        _pages.Add(page);
    }

    public Document WithMetadata(DocumentMetadata metadata)
    {
        _metadata = metadata;
        return this;
    }

    public byte[] GeneratePdf()
    {
        if (Settings.License == null)
        {
            throw new InvalidOperationException("Set QuestPDF.Settings.License before generating a document.");
        }

        using var stream = new MemoryStream();
        var metadata = new SKDocumentPdfMetadata { Title = _metadata.Title, Creator = _metadata.Creator };
        using (var pdf = SKDocument.CreatePdf(stream, metadata))
        {
            foreach (var page in _pages)
            {
                page.Draw(pdf.BeginPage(page.PageSize.Width, page.PageSize.Height));
                pdf.EndPage();
            }

            pdf.Close();
        }

        return stream.ToArray();
    }
}

public sealed class PageDescriptor : IContainer
{
    private float _margin;
    private string _color = "#FFFFFF";
    private string? _svg;

    internal bool FitArea { get; set; }

    internal PageSize PageSize { get; private set; } = Helpers.PageSizes.A4;

    public void Size(PageSize size) => PageSize = size;

    public void Margin(float value) => _margin = value;

    public void PageColor(string color) => _color = color;

    public IContainer Content() => this;

    SvgImageDescriptor IContainer.Svg(string svg)
    {
        _svg = svg;
        return new SvgImageDescriptor(this);
    }

    internal void Draw(SKCanvas canvas)
    {
        canvas.Clear(SKColor.Parse(_color));
        if (_svg == null)
        {
            return;
        }

        using var svg = SKSvg.CreateFromSvg(_svg);
        var picture = svg.Picture ?? throw new InvalidOperationException("The SVG could not be read.");
        var bounds = picture.CullRect;
        var width = PageSize.Width - (2 * _margin);
        var height = PageSize.Height - (2 * _margin);
        // Fit the width, or with FitArea the whole picture, in the content area, keeping its
        // proportions.
        var scale = FitArea ? Math.Min(width / bounds.Width, height / bounds.Height) : width / bounds.Width;
        canvas.Translate(_margin, _margin);
        canvas.Scale(scale);
        canvas.Translate(-bounds.Left, -bounds.Top);
        canvas.DrawPicture(picture);
    }
}

/// <summary>How the SVG fills its area: by default it takes the full width.</summary>
public sealed class SvgImageDescriptor(PageDescriptor page)
{
    public void FitArea() => page.FitArea = true;
}
