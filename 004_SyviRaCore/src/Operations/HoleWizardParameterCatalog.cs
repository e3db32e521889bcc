/*
 * Lists the Hole Wizard parameters that operation options may capture, each with its value type
 * ("integer", "string", "number" or "boolean") and its unit, and looks one up by key.
 * OperationOptionsValidator uses this list to reject unknown keys and to check each parameter's
 * declared type and unit.
 */
namespace SyviRa.Core.Operations;
public static class HoleWizardParameterCatalog
{
    /// <summary>
    /// Wrapped read-only, so callers cannot replace entries in the shared static array.
    /// </summary>
    public static IReadOnlyList<OperationParameterDefinition> Parameters { get; } = Array.AsReadOnly(new[]{
        new OperationParameterDefinition("Type","integer","#"),
        new OperationParameterDefinition("EndCondition","integer","#"),
        new OperationParameterDefinition("Standard","integer","#"),
        new OperationParameterDefinition("FastenerType","integer","#"),
        new OperationParameterDefinition("Size","string",""),
        new OperationParameterDefinition("ThruHoleDiameter","number","mm"),
        new OperationParameterDefinition("ThruHoleDepth","number","mm"),
        new OperationParameterDefinition("HoleDiameter","number","mm"),
        new OperationParameterDefinition("HoleDepth","number","mm"),
        new OperationParameterDefinition("CounterBoreDiameter","number","mm"),
        new OperationParameterDefinition("CounterBoreDepth","number","mm"),
        new OperationParameterDefinition("CounterSinkDiameter","number","mm"),
        new OperationParameterDefinition("CounterSinkAngle","number","deg"),
        new OperationParameterDefinition("MidCounterSinkDiameter","number","mm"),
        new OperationParameterDefinition("MidCounterSinkAngle","number","deg"),
        new OperationParameterDefinition("NearSideCounterSink","boolean",""),
        new OperationParameterDefinition("FarSideCounterSink","boolean","")});
    /// <summary>
    /// Matching is ordinal and case-sensitive, so "holeDiameter" finds nothing and returns null.
    /// </summary>
    public static OperationParameterDefinition? Find(string key) => Parameters.FirstOrDefault(p=>string.Equals(p.Key,key,StringComparison.Ordinal));
}
