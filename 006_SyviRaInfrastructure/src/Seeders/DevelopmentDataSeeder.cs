using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace SyviRa.Infrastructure.Seeders;

/// <summary>
/// Seeder de datos de desarrollo local.
/// Crea el grupo "quadanex" con el proyecto por defecto "SUBCUCHILLAS".
/// No toca el resto de seeders (DefaultGroupSeeder opera en paralelo, sobre 'default').
///
/// Idempotente: si ya existe el grupo 'quadanex', no hace nada.
/// </summary>
public static class DevelopmentDataSeeder
{
    private const string GroupCode = "quadanex";
    private const string ProjectCode = "SUBCUCHILLAS";

    public static async Task SeedAsync(
        AppDbContext context,
        UserManager<ApplicationUser> userManager)
    {
        // The group code alone decides whether this runs; if the group exists but the project or
        // access row is absent, they are not recreated.
        if (await context.Groups.AnyAsync(g => g.Code == GroupCode))
            return;

        var admin = await userManager.FindByEmailAsync("admin@syvira.local");
        var createdBy = admin?.Id ?? "system";

        var group = new Group
        {
            Id = Guid.NewGuid(),
            Code = GroupCode,
            Name = "Quadanex",
            Description = "",
            CreatedBy = createdBy,
            SecuritySettingsJson = "{}",
            AutopilotSettingsJson = "{}"
        };
        context.Groups.Add(group);

        // Without the admin account the group and project are still created, just with no member.
        if (admin != null)
        {
            context.GroupMemberships.Add(new GroupMembership
            {
                GroupId = group.Id,
                UserId = admin.Id
            });
        }

        var project = new Project
        {
            Id = Guid.NewGuid(),
            GroupId = group.Id,
            Code = ProjectCode,
            Name = "Subcuchillas",
            Description = "",
            Status = ProjectStatus.Published,
            CreatedBy = createdBy
        };
        context.Projects.Add(project);

        // The project already carries GroupId; this separate access row links the group to the
        // project as well.
        context.GroupProjectAccesses.Add(new GroupProjectAccess
        {
            GroupId = group.Id,
            ProjectId = project.Id
        });

        // One save for group, membership, project and access, so they are stored together or not
        // at all.
        await context.SaveChangesAsync();
    }
}
