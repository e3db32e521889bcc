/*
 * Checks the PDF quote generator at two levels: the finished bytes from GenerateQuoteAsync (PDF
 * header, content type and page count read through PdfBytes) and the page elements ComposeQuote
 * lays out, whose "text" descendants hold the strings that get printed. It also checks the
 * template path, where only the "builtin:" names render and any other content fails with a fixed
 * message.
 */
using SyviRa.Documents.Models;
using SyviRa.Documents.Services;

namespace SyviRa.Documents.Tests;

public class PdfDocumentServiceTests
{
    /// <summary>
    /// Input variables run Item1..ItemN, each valued at ten times its index, so Context(2) gives
    /// Item1=10 and Item2=20. The number of rows decides how many pages the quote needs.
    /// </summary>
    private static DocumentContext Context(int lines) => new()
    {
        Project = new ProjectInfo { Code = "P1", Name = "Plates" },
        ModelInstance = new ModelInstanceInfo { Code = "M-7", Name = "Plate 7" },
        User = new UserInfo { FullName = "Ana Ruiz", Company = "Ruiz SL" },
        InputVariables = Enumerable.Range(1, lines).ToDictionary(i => $"Item{i}", i => (object?)(i * 10)),
    };

    [Fact]
    public async Task A_quote_with_two_lines_is_a_one_page_pdf_listing_both()
    {
        var context = Context(2);

        var result = await new PdfDocumentService().GenerateQuoteAsync(context);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal("application/pdf", result.ContentType);
        Assert.StartsWith("%PDF", PdfBytes.Text(result.Content!));
        Assert.Equal(1, PdfBytes.PageCount(result.Content!));
        // The same context is laid out again because the rendered bytes are only checked for their
        // header and page count, while the page elements show the actual strings.
        var page = Assert.Single(PdfDocumentService.ComposeQuote(context, DateTime.Now));
        var texts = page.Descendants().Where(e => e.Name.LocalName == "text").Select(e => e.Value).ToList();
        Assert.Contains("Item1", texts);
        // "20" is Item2's value, 2 * 10.
        Assert.Contains("20", texts);
        Assert.Contains("Ana Ruiz", texts);
    }

    [Fact]
    public void Rows_past_one_page_continue_on_the_next_and_none_is_lost()
    {
        // With 31 rows the quote needs exactly two pages. Assert.All then checks that no row is
        // dropped at the page break.
        var pages = PdfDocumentService.ComposeQuote(Context(31), DateTime.Now);

        Assert.Equal(2, pages.Count);
        var texts = pages.SelectMany(p => p.Descendants().Where(e => e.Name.LocalName == "text").Select(e => e.Value)).ToList();
        Assert.All(Enumerable.Range(1, 31), i => Assert.Contains($"Item{i}", texts));
        // The second page carries its own number against the total.
        Assert.Contains("2 / 2", texts);
    }

    [Theory]
    [InlineData("builtin:technical", true)]
    [InlineData("builtin:bom", true)]
    [InlineData("<h1>{{ model.code }}</h1>", false)]
    public async Task Only_predefined_templates_render_from_template_content(string content, bool renders)
    {
        var result = await new PdfDocumentService().GenerateFromTemplateAsync(content, Context(2));

        Assert.Equal(renders, result.Success);
        // Content that is neither builtin name must fail rather than render.
        if (!renders)
        {
            // The API translates this exact text.
            Assert.Equal("Custom Scriban templates for PDF are not yet implemented. Use predefined templates.", result.ErrorMessage);
        }
    }
}
