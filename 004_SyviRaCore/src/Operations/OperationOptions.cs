using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SyviRa.Core.Operations
{
    /// <summary>
    /// Represents the supported overridable options for a model operation,
    /// such as the provider to use.
    /// </summary>
    [JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
    public sealed record OperationOptions
    {
        /// <summary>
        /// Applies when the JSON omits "provider"; an explicit null still overrides it, since
        /// System.Text.Json assigns nulls to reference properties.
        /// </summary>
        public string Provider { get; init; } = "holeWizard";
        public int Version { get; init; } = 1;
        public List<OperationParameter> Parameters { get; init; } = [];
    }
}
