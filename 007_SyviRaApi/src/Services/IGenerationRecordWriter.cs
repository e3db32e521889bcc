using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Services;

/// <summary>
/// Writes the record of a generation job for its output folder.
/// </summary>
public interface IGenerationRecordWriter
{
    /// <summary>
    /// outputFolder is the folder the record is written for; ct defaults to none.
    /// </summary>
    Task WriteAsync(GenerationJob job, string outputFolder, CancellationToken ct = default);
}
