using System.Text.Json;
using System.Text.Json.Nodes;
using SyviRa.Documents.Models;
using SyviRa.Documents.Models.Drawing;
using SyviRa.Documents.Services;
using SyviRa.Documents.Services.Drawing;

namespace SyviRa.Documents.Tests;

public class DrawingTests
{
    // A 180 x 60 mm title block: two cells split by a wall at x = 60.
    private const string TitleBlock =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"180mm\" height=\"60mm\" viewBox=\"0 0 180 60\">" +
        "<rect x=\"0\" y=\"0\" width=\"180\" height=\"60\" fill=\"none\" stroke=\"#000\"/>" +
        "<line x1=\"60\" y1=\"0\" x2=\"60\" y2=\"60\" stroke=\"#000\"/>" +
        "<text x=\"2\" y=\"10\" font-size=\"5\">&lt;code&gt;</text>" +
        "<text x=\"62\" y=\"10\" font-size=\"5\">&lt;scale&gt;</text></svg>";

    private static JsonObject Template(string? leaveOut = null)
    {
        var variables = new JsonObject();
        foreach (var role in PlateHoleRowRoles.Required.Append(PlateHoleRowRoles.HoleDiameter).Where(r => r != leaveOut))
        {
            variables[role] = role.ToUpperInvariant();
        }

        return new JsonObject
        {
            ["kind"] = "PlateHoleRow",
            ["variables"] = variables,
            ["titleBlock"] = new JsonObject
            {
                ["svg"] = TitleBlock,
                ["fields"] = new JsonObject
                {
                    ["code"] = new JsonObject { ["source"] = "InstanceCode" },
                    ["scale"] = new JsonObject { ["source"] = "Scale" },
                },
            },
        };
    }

    // Values as the API hands them over: deserialized from the instance's stored JSON.
    private static DocumentContext Context(string code = "M-7", string counterboreDepth = "8") => new()
    {
        ModelInstance = new ModelInstanceInfo { Code = code },
        InputVariables = JsonSerializer.Deserialize<Dictionary<string, object?>>(
            "{\"LENGTH\":300,\"WIDTH\":80,\"THICKNESS\":20,\"FIRSTX\":50,\"HOLEY\":40,\"HOLESPACING\":100," +
            "\"HOLECOUNT\":3,\"COUNTERBOREDIAMETER\":20,\"COUNTERBOREDEPTH\":" + counterboreDepth + "," +
            "\"BEVELHEIGHT\":3,\"BEVELANGLE\":30,\"HOLEDIAMETER\":\"9\"}")!,
    };

    [Fact]
    public async Task A_plate_hole_row_template_gives_a_one_page_A3_landscape_pdf()
    {
        var result = await new DrawingPdfService().GenerateAsync(Template().ToJsonString(), Context());

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal("M-7.pdf", result.FileName);
        Assert.Equal(1, PdfBytes.PageCount(result.Content!));
        var (width, height) = Assert.Single(PdfBytes.MediaBoxes(result.Content!));
        Assert.Equal(1190.55, width, 0.5);
        Assert.Equal(841.89, height, 0.5);
    }

    [Fact]
    public void The_reader_refuses_a_template_missing_a_required_role_and_names_it()
    {
        var definition = DrawingTemplateReader.Read(Template(leaveOut: "bevelAngle").ToJsonString(), out var errors);

        Assert.Null(definition);
        Assert.Equal(["Missing variable for required role 'bevelAngle'."], errors);
    }

    [Theory]
    [InlineData("{\"kind\":\"Gear\"}", "Unsupported drawing kind 'Gear'. Supported kinds: PlateHoleRow.")]
    [InlineData("[1]", "TemplateContent is not a valid drawing definition: expected a JSON object.")]
    [InlineData(" ", "A drawing template needs TemplateContent with its JSON definition.")]
    public void The_reader_names_what_makes_a_template_unreadable(string json, string expected)
    {
        Assert.Null(DrawingTemplateReader.Read(json, out var errors));
        Assert.Contains(expected, errors);
    }

    [Fact]
    public void The_reader_reports_every_role_and_field_problem_at_once()
    {
        var template = Template();
        template["variables"]!["colour"] = "C";
        template["variables"]!["length"] = " ";
        var fields = template["titleBlock"]!["fields"]!;
        fields["a b"] = new JsonObject { ["text"] = "x" };
        fields["both"] = new JsonObject { ["text"] = "x", ["variable"] = "V" };
        fields["blank"] = new JsonObject { ["variable"] = "" };
        fields["where"] = new JsonObject { ["source"] = "Weather" };

        Assert.Null(DrawingTemplateReader.Read(template.ToJsonString(), out var errors));

        Assert.Equal(6, errors.Count);
        Assert.Equal("Role 'length' must name a SyviRa variable.", errors[0]);
        Assert.StartsWith("Unknown variable role 'colour'. Known roles: length, ", errors[1]);
        Assert.Equal("Title block field 'a b' must use letters, digits, '_', '.' or '-' (it matches the <a b> placeholder).", errors[2]);
        Assert.Equal("Title block field 'both' must have exactly one of 'text', 'variable' or 'source'.", errors[3]);
        Assert.Equal("Title block field 'blank' has an empty 'variable'.", errors[4]);
        Assert.StartsWith("Title block field 'where' has unknown source 'Weather'. Known sources: InstanceCode, ", errors[5]);
    }

    [Fact]
    public void A_stored_template_reads_back_as_it_was_checked()
    {
        var first = DrawingTemplateReader.Read(Template().ToJsonString(), out _)!;

        var stored = DrawingTemplateReader.Serialize(first);
        var again = DrawingTemplateReader.Read(stored, out var errors);

        Assert.Empty(errors);
        Assert.Equal(stored, DrawingTemplateReader.Serialize(again!));
        Assert.Equal("COUNTERBOREDEPTH", again!.Variables["counterboreDepth"]);
        Assert.Equal("Scale", again.TitleBlock!.Fields["scale"].Source);
    }

    [Theory]
    // The geometry's own check, reported against the template's variable.
    [InlineData("25", "Variable 'COUNTERBOREDEPTH' (role counterboreDepth): must be below the thickness (got 25).")]
    // A required hole dimension that is not a number is a binding error.
    [InlineData("\"deep\"", "Variable 'COUNTERBOREDEPTH' (role counterboreDepth) is not a number: 'deep'.")]
    public async Task Values_that_cannot_be_drawn_fail_with_the_variable_named(string depth, string expected)
    {
        var result = await new DrawingPdfService().GenerateAsync(Template().ToJsonString(), Context(counterboreDepth: depth));

        Assert.False(result.Success);
        Assert.Equal(expected, result.ErrorMessage);
    }

    [Fact]
    public void The_sheet_keeps_the_views_clear_of_the_title_block_and_fits_long_values_into_their_cell()
    {
        var (sheet, layout) = DrawingPdfService.ComposeSheet(
            Template().ToJsonString(), Context(code: "PLATE-WITH-A-VERY-LONG-CODE-0123456789"), DateTime.Now);

        var titleBlock = new DrawingRect(410 - 180, 287 - 60, 410, 287);
        Assert.False(layout.PlanArea.Intersects(titleBlock));
        Assert.False(layout.SectionArea.Intersects(titleBlock));

        var texts = sheet.Descendants().Where(e => e.Name.LocalName == "text").ToList();
        var code = texts.Single(t => t.Value.StartsWith("PLATE-"));
        // Room from x = 2 to the wall at 60, less a unit of padding; the font shrinks as the text
        // needs more than the condensing allows.
        Assert.Equal("57", code.Attribute("textLength")?.Value);
        Assert.True(double.Parse(code.Attribute("font-size")!.Value, System.Globalization.CultureInfo.InvariantCulture) < 5);
        var scale = texts.Single(t => t.Value == layout.PlanScale.Label);
        Assert.Null(scale.Attribute("textLength"));
    }
}
