/*
 * Holds an editable CAD engine configuration for the admin app, with a Copy method that rebuilds
 * the object field by field so pending edits can be discarded.
 */
using SyviRa.Core.Cad;

namespace SyviRa.Admin.Models;

// Espejo del Core.Configuration.CadEngineConfiguration.
public sealed class CadEngineConfigurationDto
{
    /// <summary>
    /// Declared non-null but starts as null until assigned; Copy passes on whatever value it holds.
    /// </summary>
    public string MasterPath { get; set; } = null!;
    public string AssemblyMasterPath { get; set; } = null!;
    /// <summary>
    /// Copy hands duplication of this list to a Copy extension rather than copying it inline.
    /// </summary>
    public List<FusionDocumentSet> FusionDocumentSets { get; set; } = new();
    public List<CadParameterBindingDto> ParameterBindings { get; set; } = new();
    /// <summary>
    /// Only GeneratePart starts true, so a fresh instance requests the part alone.
    /// </summary>
    public bool GeneratePart { get; set; } = true;
    public bool GenerateAssembly { get; set; }
    public bool GenerateDrawing { get; set; }
    public string? OutputFormats { get; set; }

    // Duplicado profundo (clona bindings y conjuntos de documentos) para cancelar
    // edición de forma confiable sin depender de referencias compartidas.
    public CadEngineConfigurationDto Copy() => new()
    {
        FusionDocumentSets = FusionDocumentSets.Copy(),
        MasterPath = MasterPath,
        AssemblyMasterPath = AssemblyMasterPath,
        ParameterBindings = ParameterBindings.Select(b => new CadParameterBindingDto
        {
            Variable = b.Variable,
            Parameter = b.Parameter,
            Unit = b.Unit
        }).ToList(),
        GeneratePart = GeneratePart,
        GenerateAssembly = GenerateAssembly,
        GenerateDrawing = GenerateDrawing,
        OutputFormats = OutputFormats
    };
}
