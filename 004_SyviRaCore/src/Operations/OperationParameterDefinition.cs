/*
 * Names one catalog parameter by key, with its value type and unit text.
 */
namespace SyviRa.Core.Operations;
public sealed record OperationParameterDefinition(string Key, string ValueType, string Unit);
