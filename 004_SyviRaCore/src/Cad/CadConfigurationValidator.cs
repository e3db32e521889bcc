/*
 * Checks a project's CAD settings before they are stored or turned into a job, throwing
 * CadConfigurationException with a user-facing message at the first rule broken. Parameter
 * bindings go through DeserializeBindings and SerializeBindings, and both run ValidateBindings, so
 * bindings are checked each time they cross JSON. ValidateProject adds engine-specific rules on
 * top, and requireReady adds the checks needed just before generation. CreateSnapshot reruns
 * ValidateProject, applies per-job overrides from the job inputs, checks that each bound variable
 * has a finite number, and freezes the result into a CadJobConfiguration that SerializeSnapshot
 * and DeserializeSnapshot round-trip.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Core.Cad;

public static class CadConfigurationValidator
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive property matching, and every
    /// read and write here shares them so stored JSON round-trips.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Allowed units are compared case-sensitively, so "MM" is rejected, and the empty entry lets a
    /// binding carry no unit.
    /// </summary>
    private static readonly HashSet<string> Units = new(StringComparer.Ordinal) { "", "mm", "cm", "m", "in", "deg", "rad" };

    public static List<CadParameterBinding> DeserializeBindings(string json)
    {
        try
        {
            // A null argument is treated as an empty array, but the literal JSON null deserializes
            // to null and is rejected here.
            var bindings = JsonSerializer.Deserialize<List<CadParameterBinding>>(json ?? "[]", Json) ?? throw new CadConfigurationException("CAD parameter bindings must be an array.");
            ValidateBindings(bindings);
            return bindings;
        }
        catch (JsonException)
        {
            throw new CadConfigurationException("Invalid CAD parameter bindings JSON.");
        }
    }

    /// <summary>
    /// Validation runs before writing, so malformed bindings never reach stored JSON.
    /// </summary>
    public static string SerializeBindings(List<CadParameterBinding> bindings) { ValidateBindings(bindings); return JsonSerializer.Serialize(bindings, Json); }

    private static void ValidateBindings(List<CadParameterBinding> bindings)
    {
        if (bindings == null) throw new CadConfigurationException("CAD parameter bindings must be an array.");
        if (bindings.Count > 500) throw new CadConfigurationException("A project supports at most 500 CAD parameter bindings.");
        // Duplicates are found case-insensitively, so Width and width clash as variables, and the
        // same holds for target parameters, but a variable may share a name with a parameter.
        var variables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var parameters = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var binding in bindings)
        {
            if (binding == null || !Identifier(binding.Variable) || !Identifier(binding.Parameter)) throw new CadConfigurationException("CAD bindings require valid variable and parameter identifiers.");
            // A null unit is swapped for a null character, which is not in the set, so only an
            // explicit empty string means no unit.
            if (!Units.Contains(binding.Unit ?? "\0")) throw new CadConfigurationException("CAD parameter units must be mm, cm, m, in, deg, rad or empty.");
            if (!variables.Add(binding.Variable) || !parameters.Add(binding.Parameter)) throw new CadConfigurationException("CAD bindings cannot duplicate a variable or target parameter.");
        }
    }

    /// <summary>
    /// An identifier is 1 to 100 ASCII letters, digits or underscores and cannot start with a
    /// digit: _w2 passes, while 2w and w-2 fail.
    /// </summary>
    private static bool Identifier(string value) => value is { Length: > 0 and <= 100 } && Regex.IsMatch(value, "^[A-Za-z_][A-Za-z0-9_]*$");

    /// <summary>
    /// Rules run in order and the first failure throws. Without requireReady it checks only that
    /// stored settings are consistent; with it, it also demands the masters needed for the enabled
    /// outputs and, when variables are given, that each binding names a numeric variable.
    /// </summary>
    public static void ValidateProject(
        Project project,
        IReadOnlyCollection<Variable>? variables = null,
        bool requireReady = false)
    {
        if (!CadEngines.IsSupported(project.CadEngine)) throw new CadConfigurationException("Unsupported CAD engine. Choose SolidWorks, SolidCraft or Fusion.");
        var bindings = DeserializeBindings(project.CadParameterBindingsJson);
        var sets = FusionDocumentSets.Deserialize(project.CadFusionDocumentSetsJson);
        // Drawing document sets are valid only on Fusion, and this is checked for SolidWorks too,
        // before its early return.
        if (sets.Count > 0 && project.CadEngine != CadEngines.Fusion)
            throw new CadConfigurationException("Native cloud drawing masters are supported only for Fusion.");
        // SolidWorks stops here, so its master paths, output flags and formats are not checked.
        if (project.CadEngine == CadEngines.SolidWorks) return;
        if (string.IsNullOrWhiteSpace(project.CadMasterPath))
        {
            // A part master is needed when the part is generated, when neither assembly nor
            // drawing is on, or when only drawing is on but export formats are set. With part off,
            // assembly off, drawing on and formats blank, no master is needed; the same with
            // formats STEP needs one.
            if (requireReady && (project.GeneratePart || (!project.GenerateAssembly && (!project.GenerateDrawing || !string.IsNullOrWhiteSpace(project.OutputFormats)))))
                throw new CadConfigurationException("Select a native CAD master before generating this project.");
        }
        else
        {
            var extension = Path.GetExtension(project.CadMasterPath);
            // Fusion accepts only .f3d, and SolidCraft accepts .sc or .solidcraft; both
            // comparisons ignore case.
            if (project.CadEngine == CadEngines.Fusion ? !extension.Equals(".f3d", StringComparison.OrdinalIgnoreCase) : !(extension.Equals(".sc", StringComparison.OrdinalIgnoreCase) || extension.Equals(".solidcraft", StringComparison.OrdinalIgnoreCase)))
                throw new CadConfigurationException(project.CadEngine == CadEngines.Fusion ? "Fusion requires a self-contained .f3d master." : "SolidCraft requires a .sc or .solidcraft master.");
            // The path is capped at 1000 characters and may not hold null, carriage return or line
            // feed characters.
            if (project.CadMasterPath.Length > 1000 || project.CadMasterPath.IndexOfAny(['\0', '\r', '\n']) >= 0) throw new CadConfigurationException("Invalid native CAD master path.");
        }
        // Only SolidCraft and Fusion reach this line, so it rejects drawing and assembly output on
        // SolidCraft.
        if ((project.GenerateDrawing || project.GenerateAssembly) && project.CadEngine != CadEngines.Fusion) throw new CadConfigurationException(project.CadEngine + " does not support native drawing or assembly output.");
        if (!string.IsNullOrWhiteSpace(project.CadAssemblyMasterPath))
        {
            // Any assembly master path is rejected on a non-Fusion engine, whatever its extension.
            if (project.CadEngine != CadEngines.Fusion || !Path.GetExtension(project.CadAssemblyMasterPath).Equals(".f3d",StringComparison.OrdinalIgnoreCase) || project.CadAssemblyMasterPath.Length>1000 || project.CadAssemblyMasterPath.IndexOfAny(['\0','\r','\n'])>=0) throw new CadConfigurationException("Fusion assemblies require a self-contained .f3d master.");
        }
        else if (requireReady && project.GenerateAssembly) throw new CadConfigurationException("Select a Fusion assembly master before generating an assembly.");
        // Unlike the master checks, this one applies even without requireReady.
        if (project.GenerateDrawing && sets.Count == 0) throw new CadConfigurationException("Select native Fusion drawing masters before generating drawings.");
        // The normalized result is discarded; the call is made only so that bad formats throw.
        ValidateFormats(project.OutputFormats);
        if (requireReady && variables != null)
            foreach (var binding in bindings)
            {
                // Names match case-sensitively here, although bindings are deduplicated
                // case-insensitively, and SingleOrDefault throws InvalidOperationException if two
                // variables share the name.
                var variable = variables.SingleOrDefault(v => v.Name == binding.Variable);
                if (variable == null || variable.Type is not (VariableType.Int or VariableType.Decimal))
                    throw new CadConfigurationException("CAD binding '" + binding.Variable + "' must reference an existing numeric project variable.");
            }
    }

    /// <summary>
    /// Blank input comes back unchanged, so null stays null. Otherwise entries are trimmed and
    /// upper-cased, so " step, Stl" becomes "STEP,STL"; an empty entry such as a trailing comma,
    /// any other format, or a repeat like STEP,step throws.
    /// </summary>
    public static string ValidateFormats(string formats)
    {
        if (string.IsNullOrWhiteSpace(formats)) return formats;
        var values = formats.Split(',').Select(f => f.Trim().ToUpperInvariant()).ToArray();
        if (values.Any(f => f is not ("STEP" or "STL")) || values.Distinct().Count() != values.Length)
            throw new CadConfigurationException("SolidCraft and Fusion export formats must contain only STEP and STL, without duplicates.");
        return string.Join(",", values);
    }

    /// <summary>
    /// Returns null for SolidWorks. For the other engines the project's flags and formats are
    /// defaults that job inputs may override through reserved keys, and readiness is then judged on
    /// the effective values.
    /// </summary>
    public static CadJobConfiguration? CreateSnapshot(
        Project project,
        IReadOnlyCollection<Variable> variables,
        string inputsJson,
        string calculatedJson)
    {
        // requireReady is off because readiness is judged below against the per-job flags rather
        // than the project's.
        ValidateProject(project, variables);
        if (project.CadEngine == CadEngines.SolidWorks) return null;
        try
        {
            var raw = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(inputsJson, Json) ?? throw new CadConfigurationException("Job inputs must be an object.");
            var calculated = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(calculatedJson, Json) ?? throw new CadConfigurationException("Job calculated values must be an object.");
            bool generateNative = project.GeneratePart;
            bool generateAssembly = project.GenerateAssembly;
            bool generateDrawing = project.GenerateDrawing;
            var fusionSets = FusionDocumentSets.Deserialize(project.CadFusionDocumentSetsJson);
            string outputFormats = ValidateFormats(project.OutputFormats);
            // Each override must be a JSON boolean. On non-Fusion engines the assembly and drawing
            // overrides may only be false: true throws and false is ignored.
            foreach (var key in new[] { "__format_part", "__format_assembly", "__format_drawing" })
                if (raw.TryGetValue(key, out var flag))
                {
                    if (flag.ValueKind is not (JsonValueKind.True or JsonValueKind.False)) throw new CadConfigurationException(key + " must be a boolean.");
                    if (key == "__format_part") generateNative = flag.GetBoolean();
                    else if (key == "__format_assembly" && project.CadEngine == CadEngines.Fusion) generateAssembly = flag.GetBoolean();
                    else if (key == "__format_drawing" && project.CadEngine == CadEngines.Fusion) generateDrawing = flag.GetBoolean();
                    else if (flag.GetBoolean()) throw new CadConfigurationException("This engine does not support the requested native assembly or drawing output.");
                }
            if (raw.TryGetValue("__format_exports", out var exports))
            {
                if (exports.ValueKind != JsonValueKind.String) throw new CadConfigurationException("__format_exports must be a comma-separated string containing STEP and/or STL.");
                // An empty string clears the export formats for this job only.
                outputFormats = ValidateFormats(exports.GetString());
            }
            var bindings = DeserializeBindings(project.CadParameterBindingsJson);
            foreach (var binding in bindings)
            {
                // The numeric-variable check is repeated here because ValidateProject skipped it
                // with requireReady off.
                var variable = variables.SingleOrDefault(v => v.Name == binding.Variable);
                if (variable == null || variable.Type is not (VariableType.Int or VariableType.Decimal)) throw new CadConfigurationException("CAD binding '" + binding.Variable + "' must reference an existing numeric project variable.");
                // A calculated value wins over a raw input of the same name. The value must be a
                // JSON number, so a numeric string like "12" is rejected, as is a number that does
                // not fit a finite double.
                if ((!calculated.TryGetValue(binding.Variable, out var value) && !raw.TryGetValue(binding.Variable, out value)) || value.ValueKind != JsonValueKind.Number || !value.TryGetDouble(out var number) || !double.IsFinite(number)) throw new CadConfigurationException("CAD variable '" + binding.Variable + "' must have a finite numeric value before generation.");
            }
            if (generateDrawing && fusionSets.Count == 0) throw new CadConfigurationException("Select native Fusion drawing masters before generating drawings.");
            if (generateAssembly && string.IsNullOrWhiteSpace(project.CadAssemblyMasterPath)) throw new CadConfigurationException("Select a Fusion assembly master before generating an assembly.");
            // This is the same master rule as ValidateProject's readiness check, applied to the
            // per-job flags and formats.
            if ((generateNative || (!generateAssembly && (!generateDrawing || !string.IsNullOrWhiteSpace(outputFormats)))) && string.IsNullOrWhiteSpace(project.CadMasterPath)) throw new CadConfigurationException("Select a native CAD master before generating this project.");
            // At least one output must remain after the overrides.
            if (!generateNative && !generateAssembly && !generateDrawing && string.IsNullOrWhiteSpace(outputFormats)) throw new CadConfigurationException("Select native output, STEP or STL before generation.");
            // A missing part master becomes an empty string in the snapshot.
            return new CadJobConfiguration
            {
                MasterPath = project.CadMasterPath ?? string.Empty,
                AssemblyMasterPath = project.CadAssemblyMasterPath,
                GenerateAssembly = generateAssembly,
                ModelsPath = project.ModelsPath,
                GenerateDrawing = generateDrawing,
                FusionDocumentSets = fusionSets,
                ParameterBindings = bindings,
                GenerateNative = generateNative,
                OutputFormats = outputFormats
            };
        }
        catch (JsonException)
        {
            // Malformed input or calculated JSON is reported with one generic message.
            throw new CadConfigurationException("Invalid CAD job variable JSON.");
        }
    }

    public static string SerializeSnapshot(CadJobConfiguration configuration) => JsonSerializer.Serialize(configuration, Json);
    /// <summary>
    /// Null JSON yields null, meaning no snapshot is stored.
    /// </summary>
    public static CadJobConfiguration? DeserializeSnapshot(string? json) =>
        json is null ? null : JsonSerializer.Deserialize<CadJobConfiguration>(json, Json);
}
