/*
 * Tests the hole-layout rules. SketchHolePlan.FromVariables validates a plate's hole variables and
 * places the holes, and ValidatePhysicalHole checks a built hole against the plan.
 * HoleWizardOperationSet.ResolveTypeAndEnd fills in whichever of hole type and end condition the
 * caller left unset. Every refusal surfaces as an InvalidOperationException whose message the
 * tests match in part.
 */
using SolidWorks.Interop.swconst;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker.Tests;

public class HoleRulesTests
{
    private const int Blind = (int)swEndConditions_e.swEndCondBlind;
    private const int Through = (int)swEndConditions_e.swEndCondThroughAll;

    /// <summary>
    /// A baseline layout that passes every rule; each test changes one key at a time to hit a
    /// single check.
    /// </summary>
    private static Dictionary<string, object> Plate() => new()
    {
        ["HoleCount"] = 3,
        ["HoleSpacing"] = 30,
        ["PBSquareSide"] = 10,
        ["Diámetro de taladro hasta el siguiente@Croquis5"] = 8,
        ["Diámetro de avellanado de medio@Croquis5"] = 12,
        ["Diámetro de refrentado@Croquis5"] = 14,
        ["Profundidad de refrentado@Croquis5"] = 2,
        ["D1@Croquis1"] = 200,
        ["D2@Croquis1"] = 50,
        ["D1@Grueso_Ancho_Largo"] = 10,
        ["D1@1er taladro"] = 20,
        ["D2@1er taladro"] = 25,
    };

    [Fact]
    public void SketchHolePlan_PlacesTheHolesByTheirGapsInMetres()
    {
        var variables = Plate();
        // With HoleCount 3 two gaps are needed, and they may be numbers or numeric strings. The
        // first hole sits at D1@1er taladro = 20 mm, then 20+25 = 45 and 45+40 = 85 mm, all in
        // metres, with Y fixed at D2@1er taladro = 25 mm.
        variables["HoleGap1"] = 25;
        variables["HoleGap2"] = "40";

        var plan = SketchHolePlan.FromVariables(variables);

        Assert.Equal([0.020, 0.045, 0.085], plan.Positions.Select(p => Math.Round(p.X, 9)));
        Assert.All(plan.Positions, p => Assert.Equal(0.025, p.Y, 9));
    }

    /// <summary>
    /// Theory values arrive as doubles, so 2.5 exercises the integer check. HoleGap1 alone shows
    /// that a count of 3 demands both gaps.
    /// </summary>
    [Theory]
    [InlineData("HoleCount", 2.5, "integer between 1 and 50")]
    [InlineData("HoleSpacing", 14, "spacing must exceed")]
    [InlineData("PBSquareSide", 5, "diagonal must exceed")]
    [InlineData("D2@1er taladro", 45, "extend outside the part")]
    [InlineData("HoleGap1", 30, "exactly HoleGap1..2")]
    [InlineData("PBEnabled", 2, "0 (V) or 1 (PB)")]
    public void SketchHolePlan_RefusesALayoutThatBreaksARule(string key, double value, string message)
    {
        var variables = Plate();
        variables[key] = value;

        var error = Assert.Throws<InvalidOperationException>(() => SketchHolePlan.FromVariables(variables));
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void ValidatePhysicalHole_ChecksTheBoreOfAVLayout()
    {
        var variables = Plate();
        // PBEnabled 0 selects the V layout, and the bore-diameter check below is the one expected
        // to fail for it.
        variables["PBEnabled"] = 0;
        var plan = SketchHolePlan.FromVariables(variables);

        var error = Assert.Throws<InvalidOperationException>(() => plan.ValidatePhysicalHole([(0.0045, 0), (0.007, 0.002)]));
        Assert.Contains("bore diameter", error.Message);
    }

    /// <summary>
    /// The columns are type, end, whether each was set, then the expected pair. Setting only the
    /// end derives the type: 11 becomes 16 and 24 becomes 29 for through-all, and 17 becomes 11 for
    /// blind. Setting only the type derives the end: 25 gives through-all and 13 gives blind.
    /// </summary>
    [Theory]
    [InlineData(11, Blind, false, true, 11, Blind)]
    [InlineData(11, Through, false, true, 16, Through)]
    [InlineData(24, Through, false, true, 29, Through)]
    [InlineData(17, Blind, false, true, 11, Blind)]
    [InlineData(25, Blind, true, false, 25, Through)]
    [InlineData(13, Through, true, false, 13, Blind)]
    public void ResolveTypeAndEnd_DerivesWhatTheCallerDidNotSet(int type, int end, bool typeSet, bool endSet, int expectedType, int expectedEnd)
    {
        Assert.Equal((expectedType, expectedEnd), HoleWizardOperationSet.ResolveTypeAndEnd(type, end, typeSet, endSet));
    }

    [Fact]
    public void ResolveTypeAndEnd_RefusesAContradictingPair()
    {
        // Both values are set but disagree: type 25 alone resolves to through-all, so pairing it
        // with blind is refused.
        Assert.Throws<InvalidOperationException>(() => HoleWizardOperationSet.ResolveTypeAndEnd(25, Blind, true, true));
    }
}
