using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;
using SyviRa.Infrastructure.Seeders;

namespace SyviRa.Api;

/// <summary>
/// Brings the database up to date at start: the migrations, the roles, the first admin (whose
/// password comes from Seed:AdminPassword) and the seeders, which look that admin up.
/// </summary>
public static class DatabaseStartup
{
    public const string AdminEmail = "admin@syvira.local";
    public static readonly string[] RoleNames = [Roles.Admin, Roles.Autor, Roles.Worker, Roles.User];

    public static async Task InitializeAsync(IServiceProvider services, IConfiguration configuration, IHostEnvironment environment)
    {
        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;
        var db = provider.GetRequiredService<AppDbContext>();
        await db.Database.MigrateAsync();

        var roles = provider.GetRequiredService<RoleManager<IdentityRole>>();
        foreach (var role in RoleNames)
        {
            if (!await roles.RoleExistsAsync(role))
                await roles.CreateAsync(new IdentityRole(role));
        }

        var users = provider.GetRequiredService<UserManager<ApplicationUser>>();
        if (await users.FindByEmailAsync(AdminEmail) is null)
        {
            var password = configuration["Seed:AdminPassword"];
            if (string.IsNullOrEmpty(password))
                throw new InvalidOperationException("Seed:AdminPassword is not configured, so the first admin cannot be created.");
            var admin = new ApplicationUser
            {
                UserName = AdminEmail,
                Email = AdminEmail,
                EmailConfirmed = true,
                FullName = "Administrator"
            };
            var created = await users.CreateAsync(admin, password);
            if (!created.Succeeded)
                throw new InvalidOperationException("The first admin could not be created: " +
                    string.Join(" ", created.Errors.Select(e => e.Description)));
            await users.AddToRoleAsync(admin, Roles.Admin);
        }

        await DefaultGroupSeeder.SeedAsync(db, users);
        await DocumentTemplateSeeder.SeedAsync(db);
        if (environment.IsDevelopment())
            await DevelopmentDataSeeder.SeedAsync(db, users);
    }
}
