/*
 * Keeps one CAD settings profile per engine name in the project's CadConfigurationsJson, so
 * settings for other engines survive while one engine is active. The project's live CAD fields
 * describe its current engine: Read and Write overwrite that engine's profile with a Capture of
 * those fields, Apply copies a profile back onto them, and Merge folds in incoming profiles. Each
 * profile is checked by running ValidateProject on a throwaway Project built from it.
 */
using System.Text.Json;
using SyviRa.Core.Entities;

namespace SyviRa.Core.Cad;

/// <summary>
/// A per-engine copy of the project's CAD fields, with bindings and document sets held as objects
/// instead of JSON; GeneratePart defaults to true.
/// </summary>
public sealed record CadEngineConfiguration
{
    public string MasterPath { get; init; } = string.Empty;
    public string? AssemblyMasterPath { get; init; }
    public List<FusionDocumentSet> FusionDocumentSets { get; init; } = [];
    public List<CadParameterBinding> ParameterBindings { get; init; } = [];
    public bool GeneratePart { get; init; } = true;
    public bool GenerateAssembly { get; init; }
    public bool GenerateDrawing { get; init; }
    public string? OutputFormats { get; init; }
}

public static class CadEngineConfigurations
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// SolidWorks gets no export formats, while SolidCraft and Fusion default to STEP,STL.
    /// </summary>
    public static CadEngineConfiguration CreateDefault(string engine) => new()
    {
        OutputFormats = engine == CadEngines.SolidWorks ? null : "STEP,STL"
    };

    /// <summary>
    /// The project's binding JSON is parsed and validated here, so invalid bindings throw during
    /// capture.
    /// </summary>
    public static CadEngineConfiguration Capture(Project project) => new()
    {
        MasterPath = project.CadMasterPath,
        AssemblyMasterPath = project.CadAssemblyMasterPath,
        ParameterBindings = CadConfigurationValidator.DeserializeBindings(project.CadParameterBindingsJson),
        FusionDocumentSets = FusionDocumentSets.Deserialize(project.CadFusionDocumentSetsJson),
        GeneratePart = project.GeneratePart,
        GenerateAssembly = project.GenerateAssembly,
        GenerateDrawing = project.GenerateDrawing,
        OutputFormats = project.OutputFormats
    };

    public static Dictionary<string, CadEngineConfiguration> Read(Project project)
    {
        Dictionary<string, CadEngineConfiguration>? profiles;
        try
        {
            profiles = JsonSerializer.Deserialize<Dictionary<string, CadEngineConfiguration>>(project.CadConfigurationsJson, Json)
                ?? throw new CadConfigurationException("CAD configurations must be an object.");
        }
        catch (JsonException)
        {
            throw new CadConfigurationException("Invalid CAD configurations JSON.");
        }

        // The copy uses an ordinal-keyed dictionary, so engine keys stay case-sensitive to match
        // CadEngines.IsSupported.
        profiles = new Dictionary<string, CadEngineConfiguration>(profiles, StringComparer.Ordinal);
        // Stored profiles are checked before the live fields replace the current engine's entry,
        // and the combined set is checked again after.
        Validate(profiles);
        profiles[project.CadEngine] = Capture(project);
        Validate(profiles);
        return profiles;
    }

    public static void Merge(
        Dictionary<string, CadEngineConfiguration> profiles,
        Dictionary<string, CadEngineConfiguration>? incoming)
    {
        // Incoming profiles are validated as a whole before any is copied, so a bad one leaves
        // profiles untouched, and engines absent from incoming keep their entries.
        if (incoming == null) return;
        Validate(incoming);
        foreach (var (engine, configuration) in incoming) profiles[engine] = configuration;
    }

    /// <summary>
    /// Copies each profile field onto the project but leaves CadEngine unchanged.
    /// </summary>
    public static void Apply(Project project, CadEngineConfiguration configuration)
    {
        project.CadMasterPath = configuration.MasterPath;
        project.CadAssemblyMasterPath = configuration.AssemblyMasterPath;
        project.CadFusionDocumentSetsJson = FusionDocumentSets.Serialize(configuration.FusionDocumentSets);
        project.CadParameterBindingsJson = CadConfigurationValidator.SerializeBindings(configuration.ParameterBindings);
        project.GeneratePart = configuration.GeneratePart;
        project.GenerateAssembly = configuration.GenerateAssembly;
        project.GenerateDrawing = configuration.GenerateDrawing;
        project.OutputFormats = configuration.OutputFormats;
    }

    public static void Write(Project project, Dictionary<string, CadEngineConfiguration> profiles)
    {
        // The current engine's profile is refreshed from the live fields before the whole set is
        // validated and stored.
        profiles[project.CadEngine] = Capture(project);
        Validate(profiles);
        project.CadConfigurationsJson = JsonSerializer.Serialize(profiles, Json);
    }

    public static void Validate(IReadOnlyDictionary<string, CadEngineConfiguration> profiles)
    {
        // Keys must be exact engine names, so "fusion" in lower case fails.
        foreach (var (engine, configuration) in profiles)
        {
            if (!CadEngines.IsSupported(engine) || configuration == null || configuration.ParameterBindings == null)
                throw new CadConfigurationException("CAD configurations require exact engine names and complete settings.");
            // The call passes neither requireReady nor variables, so only the consistency rules
            // apply, not the readiness or variable checks.
            CadConfigurationValidator.ValidateProject(new Project
            {
                CadEngine = engine,
                CadMasterPath = configuration.MasterPath,
                CadAssemblyMasterPath = configuration.AssemblyMasterPath,
                CadParameterBindingsJson = CadConfigurationValidator.SerializeBindings(configuration.ParameterBindings),
                CadFusionDocumentSetsJson = FusionDocumentSets.Serialize(configuration.FusionDocumentSets),
                GeneratePart = configuration.GeneratePart,
                GenerateAssembly = configuration.GenerateAssembly,
                GenerateDrawing = configuration.GenerateDrawing,
                OutputFormats = configuration.OutputFormats
            });
        }
    }
}
