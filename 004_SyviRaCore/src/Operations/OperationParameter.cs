/*
 * Holds one operation parameter as plain strings read from JSON; any JSON property not declared
 * here makes deserialization fail.
 */
using System.Text.Json.Serialization;

namespace SyviRa.Core.Operations
{

    [JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
    public sealed record OperationParameter
    {
        /// <summary>
        /// Every property starts as an empty string, so one missing from the JSON reads as empty
        /// rather than null.
        /// </summary>
        public string Key { get; init; } = string.Empty;
        public string Alias { get; init; } = string.Empty;
        public string ValueType { get; init; } = string.Empty;
        public string Unit { get; init; } = string.Empty;
        public string DefaultValue { get; init; } = string.Empty;
    }
}
