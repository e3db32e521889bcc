/*
 * Builds the quote, technical sheet and bill of materials as PDFs. Each Compose method gathers
 * header label and value pairs and table rows from the DocumentContext, Pages lays them out as one
 * SVG element per A4 page in millimetres, and GenerateAsync renders those pages through QuestPDF
 * on a worker thread. The Compose methods take the generation time as a parameter; the Generate
 * methods pass the local current time. Values from the context's dictionaries are turned to text
 * by Text before they are shown.
 */
using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;
using SyviRa.Documents.Interfaces;
using SyviRa.Documents.Models;
using SyviRa.Documents.Services.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SyviRa.Documents.Services;

/// <summary>
/// The predefined PDF documents: quote, technical sheet and bill of materials. Each A4 page is
/// composed as SVG, as the drawing is, and rendered to PDF the same way.
///
/// <para>A page carries the title, the context's header lines (project, model instance, date,
/// metadata) and a table of label and value rows, continued on further pages when long.</para>
/// </summary>
public sealed class PdfDocumentService : IPdfDocumentService
{
    /// <summary>
    /// A4 portrait in millimetres; text runs from x 20 to x 190. Table rows are RowHeight apart,
    /// header lines one millimetre less.
    /// </summary>
    private const double PageWidth = 210;
    private const double PageHeight = 297;
    private const double Left = 20;
    private const double Right = PageWidth - 20;
    private const double RowHeight = 6;
    private const int RowsPerPage = 30;

    /// <summary>
    /// Returned for any content other than the three builtin keys.
    /// </summary>
    private const string CustomTemplatesUnsupported =
        "Custom Scriban templates for PDF are not yet implemented. Use predefined templates.";

    static PdfDocumentService()
    {
        // QuestPDF needs a license type before it generates a document; the static constructor
        // sets it once, before any member of this class runs.
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Only the predefined templates (builtin:quote, builtin:technical, builtin:bom) render; any
    /// other content is a custom template and is refused.
    /// </summary>
    public Task<DocumentResult> GenerateFromTemplateAsync(string templateContent, DocumentContext context)
    {
        // Content is trimmed and then compared with case, so ' builtin:bom ' renders but
        // 'Builtin:bom' is refused; null content falls to the refusing arm.
        return templateContent?.Trim() switch
        {
            "builtin:quote" => GenerateQuoteAsync(context),
            "builtin:technical" => GenerateTechnicalSheetAsync(context),
            "builtin:bom" => GenerateBomAsync(context),
            _ => Task.FromResult(new DocumentResult { Success = false, ErrorMessage = CustomTemplatesUnsupported }),
        };
    }

    public Task<DocumentResult> GenerateQuoteAsync(DocumentContext context) =>
        GenerateAsync("Quote", ComposeQuote(context, DateTime.Now), context);

    public Task<DocumentResult> GenerateTechnicalSheetAsync(DocumentContext context) =>
        GenerateAsync("TechnicalSheet", ComposeTechnicalSheet(context, DateTime.Now), context);

    public Task<DocumentResult> GenerateBomAsync(DocumentContext context) =>
        GenerateAsync("BillOfMaterials", ComposeBom(context, DateTime.Now), context);

    /// <summary>The quote: who it is for, and one row for each input the configuration was given.</summary>
    public static IReadOnlyList<XElement> ComposeQuote(DocumentContext context, DateTime generatedAt)
    {
        var header = Header(context, generatedAt);
        // User lines with a blank value are added anyway; Pages leaves them out.
        if (context.User != null)
        {
            header.Add(("Customer", context.User.FullName));
            header.Add(("Company", context.User.Company));
            header.Add(("Email", context.User.Email));
            header.Add(("Phone", context.User.Phone));
        }

        return Pages("Quote", header, ("Item", "Value"), Rows(context.InputVariables));
    }

    /// <summary>The technical sheet: the inputs, then the computed results.</summary>
    public static IReadOnlyList<XElement> ComposeTechnicalSheet(DocumentContext context, DateTime generatedAt)
    {
        var header = Header(context, generatedAt);
        header.Add(("Description", context.Project?.Description));
        // Inputs come first, then the computed results, in one table that is paged as a whole.
        var rows = Rows(context.InputVariables)
            .Concat(Rows(context.ComputedVariables))
            .ToList();
        return Pages("Technical sheet", header, ("Characteristic", "Value"), rows);
    }

    /// <summary>The bill of materials: the computed results, numbered in order.</summary>
    public static IReadOnlyList<XElement> ComposeBom(DocumentContext context, DateTime generatedAt)
    {
        // The number is the row's position in the computed results, from 1.
        var rows = Rows(context.ComputedVariables)
            .Select((row, i) => ($"{i + 1}. {row.Label}", row.Value))
            .ToList();
        return Pages("Bill of materials", Header(context, generatedAt), ("Item", "Quantity / value"), rows);
    }

    private static async Task<DocumentResult> GenerateAsync(string name, IReadOnlyList<XElement> pages, DocumentContext context)
    {
        try
        {
            // A blank code leaves the PDF title as the name alone; otherwise it is the name, a
            // space and the code after XmlSafe.
            var code = TitleBlockSvg.XmlSafe(context.ModelInstance?.Code ?? string.Empty);
            var title = string.IsNullOrWhiteSpace(code) ? name : $"{name} {code}";
            // Rendering is synchronous and CPU-bound, so it runs off the caller's thread.
            var bytes = await Task.Run(() => Render(pages, title));

            // The file name is the name and the UTC time to the second, as
            // name_yyyyMMdd_HHmmss.pdf, while the Date line uses the time given to the Compose
            // method.
            return new DocumentResult
            {
                Success = true,
                Content = bytes,
                ContentType = "application/pdf",
                FileName = $"{name}_{DateTime.UtcNow:yyyyMMdd_HHmmss}.pdf",
            };
        }
        catch (Exception ex)
        {
            // The pages are built before this method is entered, so only title building and
            // rendering failures become a failed result here rather than an exception.
            return new DocumentResult { Success = false, ErrorMessage = $"PDF generation failed: {ex.Message}" };
        }
    }

    /// <summary>
    /// Each SVG becomes one A4 page with no margin; since the SVG is 210 by 297 mm like the page,
    /// FitArea lets it fill the page.
    /// </summary>
    private static byte[] Render(IReadOnlyList<XElement> pages, string title)
    {
        return Document
            .Create(document =>
            {
                foreach (var svg in pages)
                {
                    document.Page(page =>
                    {
                        page.Size(PageSizes.A4);
                        page.Margin(0);
                        page.PageColor(Colors.White);
                        page.Content().Svg(svg.ToString(SaveOptions.DisableFormatting)).FitArea();
                    });
                }
            })
            .WithMetadata(new DocumentMetadata { Title = title, Creator = "SyviRa" })
            .GeneratePdf();
    }

    private static List<(string Label, string? Value)> Header(DocumentContext context, DateTime generatedAt)
    {
        // The Date line is always first, as dd/MM/yyyy; project, model and lot lines follow when
        // present, then every metadata entry.
        var header = new List<(string Label, string? Value)>
        {
            ("Date", generatedAt.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)),
        };
        if (context.Project != null)
        {
            header.Add(("Project", $"{context.Project.Code} - {context.Project.Name}"));
        }

        if (context.ModelInstance != null)
        {
            header.Add(("Model", $"{context.ModelInstance.Code} - {context.ModelInstance.Name}"));
            header.Add(("Lot", context.ModelInstance.LotNumber));
        }

        header.AddRange(Rows(context.Metadata));
        return header;
    }

    private static List<(string Label, string? Value)> Rows(Dictionary<string, object?> values) =>
        values.Select(kv => (kv.Key, (string?)Text(kv.Value))).ToList();

    /// <summary>
    /// Values read from JSON arrive as JsonElement: strings lose their quotes, null and undefined
    /// give an empty string, numbers, booleans and objects show their raw JSON. Other formattable
    /// values use the invariant culture, so 12.5 prints with a dot whatever the server's culture.
    /// </summary>
    private static string Text(object? value) => value switch
    {
        null => string.Empty,
        JsonElement { ValueKind: JsonValueKind.String } element => element.GetString() ?? string.Empty,
        JsonElement { ValueKind: JsonValueKind.Null or JsonValueKind.Undefined } => string.Empty,
        JsonElement element => element.GetRawText(),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };

    /// <summary>
    /// One A4 page per <see cref="RowsPerPage"/> rows (at least one page), each with the title,
    /// the header lines that have a value, the table and the page number.
    /// </summary>
    private static IReadOnlyList<XElement> Pages(
        string title,
        IReadOnlyList<(string Label, string? Value)> header,
        (string Label, string Value) columns,
        IReadOnlyList<(string Label, string? Value)> rows)
    {
        XNamespace svg = TitleBlockSvg.Svg;
        // Every piece of text passes through XmlSafe before it becomes the text element's content.
        XElement Line(double x, double y, string text, double size = 3.5, string anchor = "start", string weight = "normal") =>
            new(svg + "text",
                new XAttribute("x", TitleBlockSvg.Format(x)),
                new XAttribute("y", TitleBlockSvg.Format(y)),
                new XAttribute("font-family", "sans-serif"),
                new XAttribute("font-size", TitleBlockSvg.Format(size)),
                new XAttribute("font-weight", weight),
                new XAttribute("text-anchor", anchor),
                TitleBlockSvg.XmlSafe(text));
        XElement Rule(double y) =>
            new(svg + "line",
                new XAttribute("x1", Left), new XAttribute("y1", TitleBlockSvg.Format(y)),
                new XAttribute("x2", Right), new XAttribute("y2", TitleBlockSvg.Format(y)),
                new XAttribute("stroke", "#000"), new XAttribute("stroke-width", "0.25"));

        // Header lines with a blank value are left out, and the same header is repeated on every
        // page.
        var shown = header.Where(h => !string.IsNullOrWhiteSpace(h.Value)).ToList();
        // Ceiling division: 61 rows give (61 + 29) / 30 = 3 pages, and no rows still give one page
        // with the header and column heads.
        var count = Math.Max(1, (rows.Count + RowsPerPage - 1) / RowsPerPage);
        var pages = new List<XElement>();
        for (var p = 0; p < count; p++)
        {
            var page = new XElement(svg + "svg",
                new XAttribute("width", $"{PageWidth}mm"),
                new XAttribute("height", $"{PageHeight}mm"),
                new XAttribute("viewBox", $"0 0 {PageWidth} {PageHeight}"),
                Line(Left, 25, title, size: 8, weight: "bold"),
                Rule(29));

            // The header starts below the title rule at 29 and moves down 5 mm per line.
            var y = 36.0;
            foreach (var (label, value) in shown)
            {
                page.Add(Line(Left, y, label, weight: "bold"), Line(Left + 40, y, value!));
                y += RowHeight - 1;
            }

            // Column heads sit one row below the header, with a rule 2 mm under them; values start
            // 90 mm right of the labels, at x 110.
            y += RowHeight;
            page.Add(Line(Left, y, columns.Label, weight: "bold"), Line(Left + 90, y, columns.Value, weight: "bold"), Rule(y + 2));
            // Page p shows rows p*30 to p*30+29.
            foreach (var (label, value) in rows.Skip(p * RowsPerPage).Take(RowsPerPage))
            {
                y += RowHeight;
                page.Add(Line(Left, y, label), Line(Left + 90, y, value ?? string.Empty));
            }

            // The page number, such as '2 / 3', is right-aligned at x 190, 10 mm above the page's
            // bottom edge.
            page.Add(Line(Right, PageHeight - 10, $"{p + 1} / {count}", size: 3, anchor: "end"));
            pages.Add(page);
        }

        return pages;
    }
}
