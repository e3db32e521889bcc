/*
 * Tests the CAD configuration checks on a Fusion project whose master file is bound to a project
 * variable. One test validates it and builds a job snapshot, and the other expects validation to
 * throw when the bound variable is not numeric. Both tests use the same project from
 * FusionProject, so only the variable type differs.
 */
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Tests;

public class CadConfigurationValidatorTests
{
    /// <summary>
    /// The binding JSON maps variable "Width" to CAD parameter "width" in mm, so each test must
    /// supply a variable with that exact name.
    /// </summary>
    private static Project FusionProject() => new()
    {
        Code = "P1",
        CadEngine = CadEngines.Fusion,
        CadMasterPath = "/masters/plate.f3d",
        CadParameterBindingsJson = "[{\"variable\":\"Width\",\"parameter\":\"width\",\"unit\":\"mm\"}]",
        GeneratePart = true,
        OutputFormats = "step, stl"
    };

    [Fact]
    public void ReadyProjectGivesAJobSnapshot()
    {
        var project = FusionProject();
        var variables = new[] { new Variable { Name = "Width", Type = VariableType.Decimal } };

        CadConfigurationValidator.ValidateProject(project, variables, requireReady: true);
        var snapshot = CadConfigurationValidator.CreateSnapshot(project, variables, "{\"Width\":12.5}", "{}");

        Assert.NotNull(snapshot);
        Assert.Equal("/masters/plate.f3d", snapshot.MasterPath);
        // Lowercase, spaced "step, stl" comes back as "STEP,STL", so the snapshot normalises the
        // format list.
        Assert.Equal("STEP,STL", snapshot.OutputFormats);
        Assert.Equal("width", Assert.Single(snapshot.ParameterBindings).Parameter);
    }

    [Fact]
    public void BindingToANonNumericVariableIsRejected()
    {
        var variables = new[] { new Variable { Name = "Width", Type = VariableType.String } };

        var error = Assert.Throws<CadConfigurationException>(() =>
            CadConfigurationValidator.ValidateProject(FusionProject(), variables, requireReady: true));

        Assert.Contains("numeric project variable", error.Message);
    }
}
