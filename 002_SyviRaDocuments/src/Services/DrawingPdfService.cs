/*
 * Turns a drawing template and a document context into a one-page PDF drawing. GenerateAsync calls
 * ComposeSheet, which reads the template, sanitizes the optional title block, resolves
 * plate-hole-row geometry from the variables bound to roles, lays it out, fills the title-block
 * fields and composes an SVG sheet. The serialized SVG is then rendered on a worker thread to an
 * A3 landscape page. Variables are looked up by Find, and TryNumber, TryParse and Text convert the
 * raw values, which may be strings, JsonElements or boxed numbers. Content problems surface as
 * DrawingTemplateException and end up as a failed DocumentResult, while cancellation still
 * propagates.
 */
using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;
using SyviRa.Documents.Interfaces;
using SyviRa.Documents.Models;
using SyviRa.Documents.Models.Drawing;
using SyviRa.Documents.Services.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SyviRa.Documents.Services;

/// <summary>
/// Composes the drawing sheet and renders it to a PDF with QuestPDF.
///
/// <para>The chain is DrawingTemplateReader (structure) → TitleBlockSvg.Sanitize → field values
/// filled into the title block → composition → QuestPDF.</para>
///
/// <para>Field values resolve from the model instance, the project, the user and the
/// computation results (ComputedVariables) or inputs.</para>
/// </summary>
public sealed class DrawingPdfService : IDrawingPdfService
{
    /// <summary>
    /// A static constructor runs once before the type is first used, so the license is set before
    /// any call to Render.
    /// </summary>
    static DrawingPdfService()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    public async Task<DocumentResult> GenerateAsync(
        string templateContent,
        DocumentContext context,
        CancellationToken cancellationToken = default)
    {
        // The code is computed once and reused for the PDF title metadata and the file name; with
        // no model instance it is empty, so the file is named drawing.pdf.
        var code = TitleBlockSvg.XmlSafe(context.ModelInstance?.Code ?? string.Empty);

        try
        {
            // The time is captured once so every Date field shows the same moment. Only the sheet
            // is needed here, so the layout is discarded.
            var (sheet, _) = ComposeSheet(templateContent, context, DateTime.Now);
            // DisableFormatting serializes the SVG without added indentation or line breaks.
            var svg = sheet.ToString(SaveOptions.DisableFormatting);

            // Rendering is synchronous and CPU-bound, so it runs off the caller's thread.
            var bytes = await Task.Run(() => Render(svg, code), cancellationToken);

            return new DocumentResult
            {
                Success = true,
                Content = bytes,
                ContentType = "application/pdf",
                FileName = (string.IsNullOrWhiteSpace(code) ? "drawing" : code) + ".pdf",
            };
        }
        catch (DrawingTemplateException ex)
        {
            // Template errors already carry readable, joined messages, so they are returned
            // without a prefix.
            return new DocumentResult { Success = false, ErrorMessage = ex.Message };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException escape to the caller instead of becoming
            // a failed result. This includes the one Task.Run throws when the token is cancelled.
            return new DocumentResult
            {
                Success = false,
                ErrorMessage = "The drawing could not be rendered: " + ex.Message,
            };
        }
    }

    /// <summary>
    /// Validates → resolves geometry → composes the sheet. Everything that can fail for content
    /// reasons (a missing role variable, a non-numeric value, out-of-range geometry) is gathered
    /// into one DrawingTemplateException.
    /// </summary>
    public static (XElement Sheet, PlateHoleRowDrawing Layout) ComposeSheet(
        string templateContent,
        DocumentContext context,
        DateTime generatedAt)
    {
        // Read returns null when the template cannot be used, and its collected errors are joined
        // with spaces into a single exception.
        var template =
            DrawingTemplateReader.Read(templateContent, out var readerErrors)
            ?? throw new DrawingTemplateException(string.Join(" ", readerErrors));

        // The title block is optional, and the sanitized element is the one used for the view
        // area, the field filling and the composition.
        var titleBlock = template.TitleBlock == null
            ? null
            : TitleBlockSvg.Sanitize(template.TitleBlock.Svg);

        var geometry = ResolveGeometry(template.Variables, context);
        // The layout is fitted to the view area derived from the sanitized title block, or from
        // null when there is none, so sanitizing has to happen first.
        var layout = PlateHoleRowLayout.Create(geometry, DrawingSvgComposer.ViewArea(titleBlock));

        if (titleBlock != null)
        {
            // Field values need the layout because the Scale source reads its plan scale, so
            // filling must come after the layout is created.
            var values = template.TitleBlock!.Fields.ToDictionary(
                f => f.Key,
                f => FieldValue(f.Value, context, layout, generatedAt),
                StringComparer.Ordinal);

            var filled = TitleBlockSvg.Fill(titleBlock, values);
            // NormalizeText takes Fill's result, so it can only run after filling.
            TitleBlockSvg.NormalizeText(titleBlock, filled);
        }

        return (DrawingSvgComposer.Compose(layout, titleBlock), layout);
    }

    private static byte[] Render(string svg, string title)
    {
        return Document
            .Create(document =>
            {
                document.Page(page =>
                {
                    page.Size(PageSizes.A3.Landscape());
                    page.Margin(0);
                    page.PageColor(Colors.White);

                    // FitArea scales the SVG to the full page area, which has no margin.
                    page.Content().Svg(svg).FitArea();
                });
            })
            .WithMetadata(new DocumentMetadata
            {
                Title = string.IsNullOrWhiteSpace(title) ? "Drawing" : title,
                Creator = "SyviRa",
            })
            .GeneratePdf();
    }

    /// <summary>
    /// A bound role's variable must hold something, and hold a number — all gathered, so a
    /// template with two problems reports both. Geometry validity itself is checked by
    /// PlateHoleRowGeometry.Validate.
    /// </summary>
    private static PlateHoleRowGeometry ResolveGeometry(
        IReadOnlyDictionary<string, string> roles,
        DocumentContext context)
    {
        // The local functions below share this list, so every read problem is collected before
        // anything is thrown.
        var errors = new List<string>();

        double ReadRequiredNumber(string role)
        {
            // A missing or bad required value becomes NaN, so the geometry can still be built
            // while the errors accumulate.
            return ReadOptionalNumber(role, required: true) ?? double.NaN;
        }

        double? ReadOptionalNumber(string role, bool required)
        {
            // An unbound role adds no error here, so a required but unbound role quietly carries
            // NaN into the geometry.
            if (!roles.TryGetValue(role, out var variable))
            {
                return null;
            }

            var raw = Find(context, variable);
            if (raw == null)
            {
                if (required)
                {
                    errors.Add($"Variable '{variable}' (role {role}) has no value.");
                }
                return null;
            }

            if (!TryNumber(raw, out var value))
            {
                errors.Add($"Variable '{variable}' (role {role}) is not a number: '{Text(raw)}'.");
                return null;
            }

            return value;
        }

        // A NaN count has either been reported already or comes from an unbound role, so both
        // checks require a finite value. A finite count also proves the role was bound, which
        // makes roles["holeCount"] safe here. For example, 3.5 fails the whole-number check,
        // 3.0000001 passes it, and 0 fails the range check.
        var count = ReadRequiredNumber("holeCount");
        if (double.IsFinite(count) && Math.Abs(count - Math.Round(count)) > 1e-6)
        {
            errors.Add(
                $"Variable '{roles["holeCount"]}' (role holeCount) must be a whole number (got {DrawingNumber.Format(count)}).");
        }
        else if (
            double.IsFinite(count)
            && (count < 1 || count > PlateHoleRowGeometry.MaxHoleCount))
        {
            errors.Add(
                $"Variable '{roles["holeCount"]}' (role holeCount) must be between 1 and {PlateHoleRowGeometry.MaxHoleCount} (got {DrawingNumber.Format(count)}).");
        }

        var geometry = new PlateHoleRowGeometry
        {
            Length = ReadRequiredNumber("length"),
            Width = ReadRequiredNumber("width"),
            Thickness = ReadRequiredNumber("thickness"),
            FirstX = ReadRequiredNumber("firstX"),
            HoleY = ReadRequiredNumber("holeY"),
            HoleSpacing = ReadRequiredNumber("holeSpacing"),

            HoleCount = count >= 1 && count <= PlateHoleRowGeometry.MaxHoleCount
                ? (int)Math.Round(count)
                : 0,
            CounterboreDiameter = ReadRequiredNumber("counterboreDiameter"),
            CounterboreDepth = ReadRequiredNumber("counterboreDepth"),
            BevelHeight = ReadRequiredNumber("bevelHeight"),
            BevelAngle = ReadRequiredNumber("bevelAngle"),
            // Optional roles stay empty when unbound or without a value.
            SquareSide = ReadOptionalNumber("squareSide", required: false),
            HoleDiameter = ReadOptionalNumber("holeDiameter", required: false),
            TransitionDiameter = ReadOptionalNumber("transitionDiameter", required: false),
            CountersinkAngle = ReadOptionalNumber("countersinkAngle", required: false),
        };

        // Read errors are reported on their own; Validate runs only when every bound role was read
        // without an error.
        if (errors.Count > 0)
        {
            throw new DrawingTemplateException(string.Join(" ", errors));
        }

        var invalid = geometry.Validate();
        if (invalid.Count > 0)
        {
            // Each problem is named by its bound variable when its key is a role in the template,
            // and by the role alone otherwise.
            throw new DrawingTemplateException(string.Join(
                " ",
                invalid.Select(p =>
                    roles.TryGetValue(p.Key, out var variable)
                        ? $"Variable '{variable}' (role {p.Key}): {p.Message}."
                        : $"Role {p.Key}: {p.Message}.")));
        }

        return geometry;
    }

    /// <summary>
    /// Resolves a title-block field from its fixed text, its variable or its named source.
    /// </summary>
    private static string FieldValue(
        DrawingFieldDefinition field,
        DocumentContext context,
        PlateHoleRowDrawing layout,
        DateTime generatedAt)
    {
        // Fixed text takes precedence over a variable, and a variable takes precedence over a
        // named source.
        if (field.Text != null)
        {
            return field.Text;
        }
        if (field.Variable != null)
        {
            // A variable with no value gives an empty string through Text(null).
            return Text(Find(context, field.Variable));
        }

        // An unknown or null source gives an empty string. CreatedBy prefers the user's full name
        // and falls back to the instance's creator.
        return field.Source switch
        {
            "InstanceCode" => context.ModelInstance?.Code ?? string.Empty,
            "InstanceName" => context.ModelInstance?.Name ?? string.Empty,
            "LotNumber" => context.ModelInstance?.LotNumber ?? string.Empty,
            "ProjectCode" => context.Project?.Code ?? string.Empty,
            "ProjectName" => context.Project?.Name ?? string.Empty,
            "Date" => generatedAt.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
            "Scale" => layout.PlanScale.Label,
            "OutputPath" => context.OutputPath ?? string.Empty,
            "CreatedBy" => string.IsNullOrWhiteSpace(context.User?.FullName)
                ? (context.ModelInstance?.CreatedBy ?? string.Empty)
                : context.User!.FullName!,
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Variables resolve from the computed results first and then the inputs; in each, an exact
    /// key match comes before a case-insensitive one, and empty values are skipped.
    /// </summary>
    private static object? Find(DocumentContext context, string variable)
    {
        // Computed results win over inputs. An empty computed value falls through to the inputs
        // instead of hiding them.
        foreach (var bag in new[] { context.ComputedVariables, context.InputVariables })
        {
            if (bag.TryGetValue(variable, out var value) && !IsEmpty(value))
            {
                return value;
            }

            // When no key matches case-insensitively, FirstOrDefault returns a default pair whose
            // Key is null. Otherwise the first match in enumeration order is used, which can be a
            // differently cased key when the exact one is empty.
            var folded = bag.FirstOrDefault(kv => kv.Key.Equals(variable, StringComparison.OrdinalIgnoreCase));
            if (folded.Key != null && !IsEmpty(folded.Value))
            {
                return folded.Value;
            }
        }

        return null;
    }

    private static bool IsEmpty(object? value)
    {
        // Whitespace-only strings count as empty, while zero, false and any other value do not.
        return value switch
        {
            null => true,
            JsonElement { ValueKind: JsonValueKind.Undefined or JsonValueKind.Null } => true,
            JsonElement { ValueKind: JsonValueKind.String } element =>
                string.IsNullOrWhiteSpace(element.GetString()),
            string text => string.IsNullOrWhiteSpace(text),
            _ => false,
        };
    }

    private static bool TryNumber(object? raw, out double value)
    {
        value = double.NaN;

        switch (raw)
        {
            case JsonElement { ValueKind: JsonValueKind.Number } element:
                // GetDouble can yield infinity for a huge literal, which the finiteness check at
                // the end rejects.
                value = element.GetDouble();
                break;
            case JsonElement { ValueKind: JsonValueKind.String } element:
                return TryParse(element.GetString(), out value);
            case string text:
                return TryParse(text, out value);
            case double or float or decimal or int or long or short or byte or uint or ulong or ushort or sbyte:
                // Boxed numeric types are widened to double, and any other type, such as bool, is
                // not a number.
                value = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                break;
            default:
                return false;
        }

        return double.IsFinite(value);
    }

    /// <summary>
    /// Invariant culture first, then a decimal comma when the text holds no dot.
    /// </summary>
    private static bool TryParse(string? text, out double value)
    {
        value = double.NaN;
        var trimmed = text?.Trim() ?? string.Empty;
        // NumberStyles.Float does not allow thousands separators, so "12,5" fails here, contains
        // no dot and is retried as "12.5". A value like "1,234.5" fails both attempts, and text
        // that parses to NaN is rejected both times as well.
        if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            && double.IsFinite(value))
        {
            return true;
        }

        return !trimmed.Contains('.')
            && double.TryParse(
                trimmed.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            && double.IsFinite(value);
    }

    private static string Text(object? raw)
    {
        // Numbers go through DrawingNumber.Format, other IFormattable values use the invariant
        // culture, and JSON objects or arrays come out as their raw JSON text.
        return raw switch
        {
            null => string.Empty,
            string text => text,
            JsonElement { ValueKind: JsonValueKind.String } element => element.GetString() ?? string.Empty,
            JsonElement { ValueKind: JsonValueKind.Number } element =>
                DrawingNumber.Format(element.GetDouble()),
            JsonElement { ValueKind: JsonValueKind.True } => "true",
            JsonElement { ValueKind: JsonValueKind.False } => "false",
            JsonElement { ValueKind: JsonValueKind.Undefined or JsonValueKind.Null } => string.Empty,
            JsonElement element => element.GetRawText(),
            double number => DrawingNumber.Format(number),
            float number => DrawingNumber.Format(number),
            decimal number => DrawingNumber.Format((double)number),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => raw.ToString() ?? string.Empty,
        };
    }
}
