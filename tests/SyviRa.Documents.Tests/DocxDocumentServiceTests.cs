/*
 * Builds a small .docx template in the temp folder with placeholders in single and double braces,
 * some split across several runs with mixed formatting, fills it through DocxDocumentService from
 * a DocumentContext, and compares each output paragraph's plain text. The template file is deleted
 * in a finally block whether or not the assertions pass.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SyviRa.Documents.Models;
using SyviRa.Documents.Services;

namespace SyviRa.Documents.Tests;

public class DocxDocumentServiceTests
{
    [Fact]
    public async Task Template_tokens_in_single_and_double_braces_come_back_with_the_values()
    {
        var path = Path.Combine(Path.GetTempPath(), $"template-{Guid.NewGuid():N}.docx");
        // Disposing the package at the end of this block saves it, so the service opens a complete
        // file.
        using (var template = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            template.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text("Model {ModelInstance.Code} for {{Project.Name}}"))),
                new Paragraph(new Run(new Text("Width {Input.Width} mm, weight {{Computed.Weight}} kg"))),
                // As a word processor leaves them after an edit: each placeholder split over runs.
                new Paragraph(new Run(new Text("Plate {ModelInstance.") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                    new Run(new RunProperties(new Bold()), new Text("Name}")), new Run(new Text(" of {{Project.")),
                    new Run(new Text("Code}")), new Run(new Text("}")))));
        }

        try
        {
            // Width is a number and Weight a string; both must come out as plain text in the
            // document.
            var context = new DocumentContext
            {
                Project = new ProjectInfo { Code = "P1", Name = "Plates" },
                ModelInstance = new ModelInstanceInfo { Code = "M-7", Name = "Plate 7" },
                InputVariables = { ["Width"] = 80 },
                ComputedVariables = { ["Weight"] = "3.5" },
            };

            var result = await new DocxDocumentService().GenerateFromTemplateAsync(path, context);

            Assert.True(result.Success, result.ErrorMessage);
            // The generated bytes are opened read-only from memory, so no output file is written.
            using var output = WordprocessingDocument.Open(new MemoryStream(result.Content!), false);
            var lines = output.MainDocumentPart!.Document!.Body!.Elements<Paragraph>().Select(p => p.InnerText).ToList();
            // The third line shows split tokens rejoined: "{{Project." plus "Code}" plus "}"
            // across three runs becomes P1.
            Assert.Equal(["Model M-7 for Plates", "Width 80 mm, weight 3.5 kg", "Plate Plate 7 of P1"], lines);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
