/*
 * Runs the EF Core migrations and the seeders against PostgreSQL. The first test migrates an empty
 * database and checks that nothing is pending and that the model matches the snapshot. It then
 * counts the public tables and migrates down to "0" to show that the rollback leaves none of them.
 * The second test creates an admin user, a project and a lookup table with no group, and runs the
 * three seeders. It then checks the templates, the default group, the memberships, and that the
 * ungrouped rows now belong to the default group.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Identity;
using SyviRa.Infrastructure.Seeders;

namespace SyviRa.Infrastructure.Tests;

public class MigrationTests
{
    /// <summary>
    /// The migration history table is left out, so the count covers only the model's tables. The
    /// column is aliased "Value" because SqlQueryRaw for a scalar type reads a column of that name.
    /// </summary>
    static int TableCount(Microsoft.EntityFrameworkCore.DbContext context) => context.Database
        .SqlQueryRaw<int>("SELECT count(*)::int AS \"Value\" FROM information_schema.tables WHERE table_schema = 'public' AND table_name <> '__EFMigrationsHistory'")
        .Single();

    [Fact]
    public void Migrations_apply_to_an_empty_database_match_the_model_and_roll_back()
    {
        using var db = PostgresDatabase.Empty();
        using var context = db.NewContext();

        // Migrate refuses to run when the snapshot and the model differ.
        context.Database.Migrate();
        Assert.Empty(context.Database.GetPendingMigrations());
        Assert.False(context.Database.HasPendingModelChanges());
        Assert.Equal(31, TableCount(context));

        // Target "0" is the state before the first migration, so every Down step runs; the count
        // of 0 that follows shows nothing is left behind.
        context.GetService<IMigrator>().Migrate("0");
        Assert.Equal(0, TableCount(context));
    }

    [Fact]
    public async Task Seeders_fill_an_empty_database_and_adopt_orphans()
    {
        using var db = new PostgresDatabase();
        await using var context = db.NewContext();
        // Only the store, password hasher, key normalizer and error describer are supplied. Both
        // validator lists are empty, so CreateAsync below runs no user or password checks.
        using var users = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(context),
            null!, new PasswordHasher<ApplicationUser>(), [], [], new UpperInvariantLookupNormalizer(),
            new IdentityErrorDescriber(), null!, null!);
        var admin = new ApplicationUser { UserName = "admin", Email = "admin@syvira.local" };
        // The admin is created without a password, before any seeder runs, so the group seeders
        // find it and can give it memberships.
        Assert.True((await users.CreateAsync(admin)).Succeeded);
        // The project and the lookup table are saved with no group; these are the orphans the
        // default group must adopt.
        context.Projects.Add(new Project { Id = Guid.NewGuid(), Code = "ORPHAN", Name = "Orphan" });
        context.LookupTables.Add(new LookupTable { Name = "Orphan table" });
        await context.SaveChangesAsync();

        await DocumentTemplateSeeder.SeedAsync(context);
        await DefaultGroupSeeder.SeedAsync(context, users);
        await DevelopmentDataSeeder.SeedAsync(context, users);

        // Three templates after seeding, checked against a database that started with none.
        Assert.Equal(3, await context.DocumentTemplates.CountAsync());
        var defaultGroup = await context.Groups.SingleAsync(g => g.Code == DefaultGroupSeeder.DefaultGroupCode);
        Assert.Equal(defaultGroup.Id, (await context.Projects.SingleAsync(p => p.Code == "ORPHAN")).GroupId);
        Assert.Equal(defaultGroup.Id, (await context.LookupTables.SingleAsync()).GroupId);
        Assert.Equal(2, await context.GroupMemberships.CountAsync(m => m.UserId == admin.Id));
        Assert.True(await context.GroupProjectAccesses.AnyAsync(a => a.Project!.Code == "SUBCUCHILLAS"));
    }
}
