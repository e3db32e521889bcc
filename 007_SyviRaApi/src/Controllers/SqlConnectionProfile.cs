using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.DTOs;
using SyviRa.Api.DTOs.Common;

namespace SyviRa.Api.Controllers;

/// <summary>
/// A saved SQL connection: a display name and the connection settings.
/// </summary>
public sealed class SqlConnectionProfile
{
    /// <summary>
    /// The display name is required and capped at 100 characters by model validation.
    /// </summary>
    [Required, StringLength(100)]
    public string Name { get; set; } = "";

    /// <summary>
    /// Initialized to an empty request so the property is never null after construction.
    /// </summary>
    [Required]
    public SqlTableImportRequest Connection { get; set; } = new();
}
