using SyviRa.Core.Operations;

namespace SyviRa.SwWorker.Models;

/// <summary>
/// One generation operation's resolved control: the operation's
/// SolidWorks name, its <see cref="OperationOptions"/>, and the parameter
/// keys whose values came from a per-instance override.
/// </summary>
public sealed record OperationControl(
    string SwName,
    OperationOptions Options,
    IReadOnlyList<string> OverriddenKeys);
