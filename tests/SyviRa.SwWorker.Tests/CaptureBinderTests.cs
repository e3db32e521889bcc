/*
 * Checks how CaptureBinder turns captured model metadata and a job's variables into the values to
 * apply. That metadata covers custom properties, features with hole-wizard options, replacement
 * models and export formats. The static Build, BuildReplacements and BuildExportPlan calls are
 * tested directly with hand-built DTOs and a null logger. The tests pin down name matching, null
 * handling, and filtering by master flag and document type.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using SyviRa.Core.Operations;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker.Tests;

public class CaptureBinderTests
{
    /// <summary>
    /// Lets variables be given as JSON values, including JSON null, as well as plain strings.
    /// </summary>
    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

    /// <summary>
    /// A master hole feature with three option parameters whose aliases are the feature name plus
    /// .Type, .End or .D. Type defaults to 24, EndCondition to 0 and HoleDiameter to 5.
    /// </summary>
    private static FeatureInfoDto Hole(string name) => new()
    {
        SwName = name,
        Alias = name,
        IsMaster = true,
        OperationOptions = new OperationOptions
        {
            Parameters =
            [
                new() { Key = "Type", Alias = name + ".Type", ValueType = "integer", Unit = "#", DefaultValue = "24" },
                new() { Key = "EndCondition", Alias = name + ".End", ValueType = "integer", Unit = "#", DefaultValue = "0" },
                new() { Key = "HoleDiameter", Alias = name + ".D", ValueType = "number", Unit = "mm", DefaultValue = "5" },
            ]
        }
    };

    [Fact]
    public void Build_TakesTheMasterCapturesOfTheDocumentTypeWithTheJobsValues()
    {
        // Only master captures for Part, or with no document type, qualify. Scale (Drawing) and
        // Owner (not master) are dropped even though they share the alias mat, and Note is left
        // out because it has no variable.
        var properties = new CustomPropertyInfoDto[]
        {
            new() { SwName = "Material", Alias = "mat", DefaultValue = "Steel", IsMaster = true },
            new() { SwName = "Weight", Alias = "w", PropertyType = "Number", IsMaster = true },
            new() { SwName = "Note", Alias = "note", IsMaster = true },
            new() { SwName = "Scale", Alias = "mat", IsMaster = true, DocumentType = "Drawing" },
            new() { SwName = "Owner", Alias = "mat", IsMaster = false },
        };
        var features = new[]
        {
            new FeatureInfoDto { SwName = "Fillet1", Alias = "fillet", IsMaster = true },
            new FeatureInfoDto { SwName = "Cut1", Alias = "cut", DefaultSuppressed = true, IsMaster = true },
            Hole("Hole1"),
        };
        // MAT still matches alias mat and Weight matches by SwName rather than by alias w, so
        // lookup ignores case and accepts either name. Json("2.50") is written out as 2.5.
        var variables = new Dictionary<string, object>
        {
            ["MAT"] = "Alu",
            ["Weight"] = Json("2.50"),
            ["fillet"] = "yes",
            ["cut"] = "maybe",
            ["Hole1.Type"] = "25",
            ["Hole1.D"] = Json("5.0"),
        };

        var result = CaptureBinder.Build(properties, features, variables, "Part", NullLogger.Instance);

        Assert.Equal(["Material=Alu", "Weight=2.5"], result.CustomProperties.Select(p => $"{p.SwName}={p.Value}"));
        // fillet "yes" suppresses Fillet1, Cut1 given "maybe" ends suppressed like its
        // DefaultSuppressed, and Hole1, which has no variable, stays unsuppressed.
        Assert.Equal(["Fillet1=True", "Cut1=True", "Hole1=False"], result.Features.Select(f => $"{f.SwName}={f.Suppressed}"));
        // Only the type was requested; the end condition follows it to through-all.
        var operation = Assert.Single(result.Operations);
        // Hole1.D equals its default 5, so only Type counts as overridden, while EndCondition
        // moves from 0 to 1 without being listed.
        Assert.Equal(["Type"], operation.OverriddenKeys);
        Assert.Equal(["25", "1", "5"], operation.Options.Parameters.Select(p => p.DefaultValue));
    }

    [Fact]
    public void Build_RefusesANullOperationValue()
    {
        // A null for an operation parameter is an error, whereas a null custom property value
        // keeps its default, as the next test shows.
        var variables = new Dictionary<string, object> { ["Hole1.D"] = Json("null") };

        var error = Assert.Throws<InvalidOperationException>(() =>
            CaptureBinder.Build([], [Hole("Hole1")], variables, "Part", NullLogger.Instance));
        Assert.Contains("cannot be null", error.Message);
    }

    [Fact]
    public void Build_KeepsThePropertyDefaultForANullValue()
    {
        var properties = new CustomPropertyInfoDto[] { new() { SwName = "Finish", Alias = "fin", DefaultValue = "Raw", IsMaster = true } };

        var result = CaptureBinder.Build(properties, [], new Dictionary<string, object> { ["fin"] = Json("null") }, "Part", NullLogger.Instance);

        Assert.Equal(["Finish=Raw"], result.CustomProperties.Select(p => $"{p.SwName}={p.Value}"));
    }

    [Fact]
    public void BuildReplacements_PrefersTheExactFileNameOverAnEndsWithMatch()
    {
        var models = new[] { new ReplacementModelInfoDto { Token = "$$PART", Paths = ["lib/XA.SLDPRT", "lib/A.SLDPRT"] } };

        // Both paths end with A.SLDPRT, and the exact file-name match wins; p => p passes each
        // path through unchanged.
        var chosen = CaptureBinder.BuildReplacements(models, new Dictionary<string, object> { ["$$PART"] = "A.SLDPRT" }, p => p, NullLogger.Instance);

        Assert.Equal("lib/A.SLDPRT", Assert.Single(chosen).ChosenPath);
    }

    [Fact]
    public void BuildExportPlan_KeepsRequestedSupportedFormatsThatTheCaptureDoesNotDisable()
    {
        var captured = new FileFormatInfoDto[]
        {
            new() { Format = "STEP", Enabled = true, OptionsJson = "{\"ap\":214}", IsMaster = true },
            new() { Format = "PDF", Enabled = true, DocumentType = "Drawing", OptionsJson = " ", IsMaster = true },
            new() { Format = "DXF", Enabled = false, IsMaster = true },
            new() { Format = "IGES", Enabled = true, IsMaster = false },
        };

        // The request list has blanks, mixed case and a repeat. The empty entry and the second
        // Step are dropped, dxf is dropped because its capture is disabled, and DWG yields
        // nothing. iges, which has only a non-master capture, is kept with the requested spelling,
        // extension .IGS, no document type and options {}.
        var plan = CaptureBinder.BuildExportPlan(captured, "step, PDF,,dxf,iges,DWG,Step", NullLogger.Instance);

        // Captured options pass through unchanged and blank options become {}. STEP, captured with
        // no document type, is planned for Part.
        Assert.Equal(
            ["STEP .STEP Part {\"ap\":214}", "PDF .PDF Drawing {}", "iges .IGS  {}"],
            plan.Select(e => $"{e.Format} {e.Extension} {e.DocumentType} {e.OptionsJson}"));
    }
}
