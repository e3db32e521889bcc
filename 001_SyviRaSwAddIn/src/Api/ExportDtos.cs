/*
 * A request holding an id and paths, and a result holding dependencies and an error.
 */
namespace SyviRa.SwAddIn.Api;

using System;
using System.Collections.Generic;

public sealed record ExportPreparationRequest(
    Guid Id,
    string[] Paths);

public sealed record ExportPreparationResult(
    Dictionary<string, string[]> Dependencies,
    string Error);
