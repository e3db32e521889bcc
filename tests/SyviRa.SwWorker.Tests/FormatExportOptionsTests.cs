/*
 * Tests FormatExportOptions.Resolve, which turns a format name and its options JSON into integer
 * and toggle preferences. Any key it cannot use goes into Ignored as "key=value" text.
 */
using SolidWorks.Interop.swconst;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker.Tests;

public class FormatExportOptionsTests
{
    [Fact]
    public void Resolve_MapsTheFormatsKeysAndReportsTheRest()
    {
        // "appearances" arrives as the string "true" and still becomes a toggle. "units" is not a
        // STEP key, so it is only reported.
        var step = FormatExportOptions.Resolve("step", """{"AP":214,"appearances":"true","units":"mm"}""");

        Assert.Equal([(swUserPreferenceIntegerValue_e.swStepAP, 214)], step.Integers);
        Assert.Equal([(swUserPreferenceToggle_e.swExportStepIncludeAppearance, true)], step.Toggles);
        Assert.Equal(["units"], step.Ignored);
    }

    /// <summary>
    /// Every case leaves no preferences. The ignored text keeps the JSON form of the value, so
    /// "V99" keeps its quotes. A JSON array in place of an object yields one fixed message instead
    /// of per-key text.
    /// </summary>
    [Theory]
    [InlineData("STEP", """{"ap":209}""", "ap=209")]
    [InlineData("DXF", """{"version":2018}""", "version=2018")]
    [InlineData("PARASOLID", """{"version":"V99"}""", "version=\"V99\"")]
    [InlineData("STL", "[1]", "<OptionsJson no es JSON válido>")]
    public void Resolve_IgnoresValuesItCannotUse(string format, string json, string ignored)
    {
        var preferences = FormatExportOptions.Resolve(format, json);

        Assert.True(preferences.IsEmpty);
        Assert.Equal([ignored], preferences.Ignored);
    }

    [Fact]
    public void Resolve_FindsParasolidVersionsByName()
    {
        // Parasolid versions are found by name: "V33" gives the numbered member and "latest" the
        // _Latest member.
        Assert.Equal((int)swParasolidOutputVersion_e.swParasolidOutputVersion_33,
            FormatExportOptions.Resolve("PARASOLID", """{"version":"V33"}""").Integers.Single().Value);
        Assert.Equal((int)swParasolidOutputVersion_e.swParasolidOutputVersion_Latest,
            FormatExportOptions.Resolve("PARASOLID", """{"version":"latest"}""").Integers.Single().Value);
    }
}
