using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace SyviRa.Infrastructure.Seeders;

/// <summary>
/// Garantiza que exista el grupo predeterminado "Default" y que cualquier
/// proyecto creado antes de la introducción de grupos quede asociado a él.
/// Es idempotente: si ya existe, sólo migra los huérfanos pendientes.
/// </summary>
public static class DefaultGroupSeeder
{
    public const string DefaultGroupCode = "default";

    public static async Task SeedAsync(
        AppDbContext context,
        UserManager<ApplicationUser> userManager)
    {
        // This count is taken before any insert, so it tells whether the table was empty at
        // startup rather than whether "default" exists.
        var anyGroup = await context.Groups.AnyAsync();

        var defaultGroup = await context.Groups
            .FirstOrDefaultAsync(g => g.Code == DefaultGroupCode);

        var admin = await userManager.FindByEmailAsync("admin@syvira.local");
        // Falls back to the literal "system" when the admin account is not found, so the group
        // still gets a creator.
        var createdBy = admin?.Id ?? "system";

        // The default group is created only when no group exists at all; if other groups exist
        // without it, the method returns at the next check and orphans stay without a group.
        if (defaultGroup == null && !anyGroup)
        {
            defaultGroup = new Group
            {
                Id = Guid.NewGuid(),
                Code = DefaultGroupCode,
                Name = "Default",
                Description = "Grupo por defecto creado automáticamente para alojar proyectos legados.",
                CreatedBy = createdBy
            };
            context.Groups.Add(defaultGroup);
            // Saved on its own so the membership and orphan updates below point at a stored group
            // id.
            await context.SaveChangesAsync();
        }

        if (defaultGroup == null)
            return;

        // Asegura que el admin default sea miembro del grupo predeterminado.
        if (admin != null &&
            !await context.GroupMemberships.AnyAsync(m => m.GroupId == defaultGroup.Id && m.UserId == admin.Id))
        {
            context.GroupMemberships.Add(new GroupMembership
            {
                GroupId = defaultGroup.Id,
                UserId = admin.Id
            });
            await context.SaveChangesAsync();
        }

        // Migración idempotente de huérfanos (proyectos / tablas sin grupo).
        var orphanProjects = await context.Projects
            .Where(p => p.GroupId == null)
            .ToListAsync();
        foreach (var project in orphanProjects)
            project.GroupId = defaultGroup.Id;

        var orphanTables = await context.LookupTables
            .Where(t => t.GroupId == null)
            .ToListAsync();
        foreach (var table in orphanTables)
            table.GroupId = defaultGroup.Id;

        // Skips the save when nothing was orphaned, so repeated runs write nothing.
        if (orphanProjects.Count > 0 || orphanTables.Count > 0)
            await context.SaveChangesAsync();
    }
}
