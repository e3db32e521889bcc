/*
 * Fills a Word template with values from a document context and returns the resulting file bytes.
 * GenerateFromTemplateAsync reads the template from disk and turns the context into a flat map of
 * token names to strings via BuildTokenDictionary. It passes both to ReplaceTokensAsync, which can
 * also be called directly with caller-built tokens. ReplaceTokensAsync edits an in-memory copy of
 * the package, first rejoining placeholders split across runs and then substituting every
 * occurrence. A failure in any step is reported as an unsuccessful DocumentResult carrying a
 * message instead of an exception.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SyviRa.Documents.Interfaces;
using SyviRa.Documents.Models;

namespace SyviRa.Documents.Services;

public class DocxDocumentService : IDocxDocumentService
{
    public async Task<DocumentResult> GenerateFromTemplateAsync(string templatePath, DocumentContext context)
    {
        try
        {
            if (!File.Exists(templatePath))
            {
                // A missing template is reported as a failed result rather than thrown.
                return new DocumentResult { Success = false, ErrorMessage = $"Template file not found: {templatePath}" };
            }

            var templateContent = await File.ReadAllBytesAsync(templatePath);
            var tokenReplacements = BuildTokenDictionary(context);
            
            return await ReplaceTokensAsync(templateContent, tokenReplacements);
        }
        catch (Exception ex)
        {
            return new DocumentResult { Success = false, ErrorMessage = $"DOCX generation failed: {ex.Message}" };
        }
    }

    public async Task<DocumentResult> ReplaceTokensAsync(byte[] templateContent, Dictionary<string, string> tokens)
    {
        try
        {
            // The bytes are copied into an expandable stream because the package is opened for
            // editing and may grow when saved.
            using var ms = new MemoryStream();
            ms.Write(templateContent, 0, templateContent.Length);
            ms.Position = 0;

            using var document = WordprocessingDocument.Open(ms, true);
            var body = document.MainDocumentPart?.Document?.Body;
            
            // A package without a main document body cannot hold placeholders, so it is rejected
            // before any edit.
            if (body == null)
            {
                return new DocumentResult { Success = false, ErrorMessage = "Invalid DOCX template: no body found" };
            }

            // Replace tokens in all text elements
            ReplaceTokensInElement(body, tokens);

            document.MainDocumentPart?.Document?.Save();
            // Disposing the package flushes its parts into ms, so ToArray below must run after
            // this call to see the edited content.
            document.Dispose();
            
            // Nothing here awaits real work, so the method completes synchronously; the file name
            // uses UTC time while the Date tokens use local time.
            return await Task.FromResult(new DocumentResult
            {
                Success = true,
                Content = ms.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                FileName = $"Document_{DateTime.UtcNow:yyyyMMdd_HHmmss}.docx"
            });
        }
        catch (Exception ex)
        {
            return new DocumentResult { Success = false, ErrorMessage = $"Token replacement failed: {ex.Message}" };
        }
    }

    private Dictionary<string, string> BuildTokenDictionary(DocumentContext context)
    {
        var tokens = new Dictionary<string, string>();

        // Current date
        tokens["Date"] = DateTime.Now.ToString("dd/MM/yyyy");
        // Dates are written in day/month/year order from the local clock.
        tokens["DateTime"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
        
        if (context.Project != null)
        {
            // A null property stays null here, and string.Replace then removes the placeholder
            // instead of inserting text.
            tokens["Project.Code"] = context.Project.Code;
            tokens["Project.Name"] = context.Project.Name;
            tokens["Project.Description"] = context.Project.Description;
        }

        if (context.ModelInstance != null)
        {
            tokens["ModelInstance.Code"] = context.ModelInstance.Code;
            tokens["ModelInstance.Name"] = context.ModelInstance.Name;
            tokens["ModelInstance.CreatedAt"] = context.ModelInstance.CreatedAt.ToString("dd/MM/yyyy");
            tokens["ModelInstance.CreatedBy"] = context.ModelInstance.CreatedBy;
        }

        if (context.User != null)
        {
            tokens["User.FullName"] = context.User.FullName;
            tokens["User.Email"] = context.User.Email;
            tokens["User.Company"] = context.User.Company;
            tokens["User.Phone"] = context.User.Phone;
        }

        // Input variables
        foreach (var input in context.InputVariables)
        {
            // Each entry becomes a prefixed key such as Input.<key>; a null value becomes an empty
            // string, so its placeholder is removed.
            tokens[$"Input.{input.Key}"] = input.Value?.ToString() ?? "";
        }

        // Computed variables
        foreach (var computed in context.ComputedVariables)
        {
            tokens[$"Computed.{computed.Key}"] = computed.Value?.ToString() ?? "";
        }

        // Metadata
        foreach (var metadata in context.Metadata)
        {
            tokens[$"Meta.{metadata.Key}"] = metadata.Value?.ToString() ?? "";
        }

        return tokens;
    }

    private void ReplaceTokensInElement(OpenXmlElement element, Dictionary<string, string> tokens)
    {
        // A placeholder the word processor split over several runs is joined into the run where it
        // starts: while a text has more '{' than '}', the next texts of its paragraph move into it.
        foreach (var paragraph in element.Descendants<Paragraph>())
        {
            var texts = paragraph.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>().ToList();
            var paragraphText = string.Concat(texts.Select(t => t.Text));
            // Paragraphs whose joined text holds no complete placeholder are left untouched, so
            // stray braces elsewhere are never merged.
            if (!tokens.Keys.Any(key => paragraphText.Contains($"{{{key}}}"))) continue;
            for (var i = 0; i < texts.Count; i++)
                for (var j = i + 1; j < texts.Count && texts[i].Text.Count(c => c == '{') > texts[i].Text.Count(c => c == '}'); j++)
                {
                    // With runs "{Proj", "ect.Na" and "me} x", the first run has one unmatched
                    // brace, so it absorbs "ect.Na", is still unbalanced, absorbs "me} x" and
                    // stops; the joined text takes the first run's formatting and the emptied runs
                    // show nothing.
                    texts[i].Text += texts[j].Text;
                    // Preserve keeps leading or trailing spaces in the merged text from being
                    // dropped.
                    texts[i].Space = SpaceProcessingModeValues.Preserve;
                    texts[j].Text = "";
                }
        }

        // Find all text elements and replace tokens
        foreach (var textElement in element.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>())
        {
            // Tokens are applied one after another to each text element in the dictionary's
            // enumeration order.
            foreach (var token in tokens)
            {
                var placeholder = $"{{{token.Key}}}";
                var doublePlaceholder = $"{{{{{token.Key}}}}}";
                // The double-brace form is replaced first; otherwise {{Key}} would become the
                // value wrapped in single braces.
                textElement.Text = textElement.Text.Replace(doublePlaceholder, token.Value).Replace(placeholder, token.Value);
            }
        }
    }
}
