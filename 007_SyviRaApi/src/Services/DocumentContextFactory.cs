/*
 * Turns a model instance and its optional creator into a DocumentContext. The stored input and
 * computed value JSON become dictionaries, and project, instance and creator details are copied
 * into small info records.
 */
using System.Text.Json;
using SyviRa.Core.Entities;
using SyviRa.Documents.Models;
using SyviRa.Infrastructure.Identity;

namespace SyviRa.Api.Services;

public static class DocumentContextFactory
{
    /// <summary>
    /// Project and User stay null when the instance has no project or there is no creator. A blank
    /// or whitespace FullName falls back to UserName, then to an empty string.
    /// </summary>
    public static DocumentContext ForInstance(ModelInstance instance, ApplicationUser? creator) => new()
    {
        InputVariables    = Deserialize(instance.InputValuesJson),
        ComputedVariables = Deserialize(instance.ComputedValuesJson),
        Project = instance.Project is null ? null : new ProjectInfo
        {
            Code = instance.Project.Code,
            Name = instance.Project.Name,
            Description = instance.Project.Description
        },
        ModelInstance = new ModelInstanceInfo
        {
            Code = instance.Code,
            Name = instance.Name,
            LotNumber = instance.LotNumber,
            CreatedAt = instance.CreatedAt,
            CreatedBy = instance.CreatedBy
        },
        User = creator is null ? null : new UserInfo
        {
            FullName = string.IsNullOrWhiteSpace(creator.FullName) ? creator.UserName ?? string.Empty : creator.FullName,
            Email    = creator.Email ?? string.Empty,
            Phone    = creator.PhoneNumber ?? string.Empty
        }
    };

    /// <summary>
    /// Null or empty text, or the JSON literal null, yields an empty dictionary. With
    /// System.Text.Json, object-typed values arrive as JsonElement.
    /// </summary>
    private static Dictionary<string, object?> Deserialize(string? json) =>
        string.IsNullOrEmpty(json)
            ? new()
            : JsonSerializer.Deserialize<Dictionary<string, object?>>(json) ?? new();
}
