/*
 * Tests the repositories against one PostgreSQL database that the class fixture shares across all
 * its tests. Each test therefore tags its codes and ids with fresh values, so rows left by the
 * other tests never match its queries. Setup is written through short-lived contexts, and results
 * are read through a new context, so they come from the database and not from tracked entities.
 * The tests cover project search and paging, variable order, instance lookup and code generation,
 * and group and user-group membership.
 */
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Infrastructure.Repositories;

namespace SyviRa.Infrastructure.Tests;

public class RepositoryTests : IClassFixture<PostgresDatabase>
{
    readonly PostgresDatabase db;

    public RepositoryTests(PostgresDatabase db) => this.db = db;

    /// <summary>
    /// Appends the first 8 hex digits of a new Guid in upper case, so Unique("Q") yields a
    /// 9-character code such as "Q" followed by eight digits or letters A–F.
    /// </summary>
    static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    /// <summary>
    /// Saves the project in its own context and returns it. Passing createdAt lets a test fix the
    /// order for newest-first paging.
    /// </summary>
    async Task<Project> AddProjectAsync(string code, string name, DateTime? createdAt = null)
    {
        await using var context = db.NewContext();
        var project = new Project { Id = Guid.NewGuid(), Code = code, Name = name, CreatedAt = createdAt ?? DateTime.UtcNow };
        context.Projects.Add(project);
        await context.SaveChangesAsync();
        return project;
    }

    [Fact]
    public async Task Project_search_matches_code_or_name_ignoring_case_and_pages_newest_first()
    {
        var tag = Unique("Q");
        var now = DateTime.UtcNow;
        // byCode matches the tag in its code and is two minutes old; byName matches it only in
        // lower case within its name and is one minute old. The third project matches neither.
        var byCode = await AddProjectAsync(tag + "-CODE", "Plain", now.AddMinutes(-2));
        var byName = await AddProjectAsync(Unique("P"), "Frame " + tag.ToLowerInvariant(), now.AddMinutes(-1));
        await AddProjectAsync(Unique("P"), "Other");
        await using (var context = db.NewContext())
        {
            context.ModelInstances.Add(new ModelInstance { Id = Guid.NewGuid(), ProjectId = byCode.Id, Code = Unique("MI") });
            await context.SaveChangesAsync();
        }

        await using var ctx = db.NewContext();
        var repository = new ProjectRepository(ctx);
        // Page size 1: page 1, searched with the lower-case tag, must hold the newer byName, and
        // page 2, searched with the upper-case tag, the older byCode. The total is 2 because
        // "Other" does not match, and the same results under both spellings show that case is
        // ignored.
        var (first, total) = await repository.GetPagedAsync(1, 1, searchTerm: tag.ToLowerInvariant());
        var (second, _) = await repository.GetPagedAsync(2, 1, searchTerm: tag);

        Assert.Equal(2, total);
        Assert.Equal(byName.Id, Assert.Single(first).Id);
        var found = Assert.Single(second);
        Assert.Equal(byCode.Id, found.Id);
        // The page's project comes back with its model instance loaded.
        Assert.Single(found.ModelInstances);
    }

    [Fact]
    public async Task Project_variables_come_in_evaluation_order_and_instances_with_their_project()
    {
        var project = await AddProjectAsync(Unique("V"), "Variables");
        // A second project with its own variable and instance shows that both lookups filter by
        // project id.
        var other = await AddProjectAsync(Unique("V"), "Other");
        await using (var context = db.NewContext())
        {
            context.Variables.AddRange(
                new Variable { Id = Guid.NewGuid(), ProjectId = project.Id, Name = "Area", Expression = "Width * Height", EvaluationOrder = 2 },
                new Variable { Id = Guid.NewGuid(), ProjectId = project.Id, Name = "Width", EvaluationOrder = 0 },
                new Variable { Id = Guid.NewGuid(), ProjectId = project.Id, Name = "Height", EvaluationOrder = 1 },
                new Variable { Id = Guid.NewGuid(), ProjectId = other.Id, Name = "Foreign", EvaluationOrder = 0 });
            context.ModelInstances.AddRange(
                new ModelInstance { Id = Guid.NewGuid(), ProjectId = project.Id, Code = Unique("MI") },
                new ModelInstance { Id = Guid.NewGuid(), ProjectId = other.Id, Code = Unique("MI") });
            await context.SaveChangesAsync();
        }

        await using var ctx = db.NewContext();
        // Order comes from EvaluationOrder, not insertion order: Width 0, Height 1, Area 2,
        // although Area was added first.
        var variables = await new VariableRepository(ctx).GetOrderedForEvaluationAsync(project.Id);
        var instances = new ModelInstanceRepository(ctx);
        var instance = Assert.Single(await instances.GetByProjectIdAsync(project.Id));
        var withProject = await instances.GetWithProjectAsync(instance.Id);

        Assert.Equal(["Width", "Height", "Area"], variables.Select(v => v.Name));
        // The instance's project arrives with all three of its own variables loaded, and not the
        // other project's.
        Assert.Equal(3, withProject!.Project.Variables.Count);
        // The expected code is the project code plus "-0002", even though the one existing
        // instance's code is a random "MI" value that does not follow that pattern.
        Assert.Equal($"{project.Code}-0002", await instances.GenerateUniqueCodeAsync(project.Id));
    }

    [Fact]
    public async Task Group_membership_lists_the_users_groups_until_removed()
    {
        // A fresh random user id, so GetForUserAsync can only see the membership this test adds.
        var user = Guid.NewGuid().ToString();
        await using var ctx = db.NewContext();
        var groups = new GroupRepository(ctx);
        var group = await groups.AddAsync(new Group { Id = Guid.NewGuid(), Code = Unique("G"), Name = "Workshop" });

        await groups.AddMembershipAsync(group.Id, user);
        Assert.NotNull(await groups.GetMembershipAsync(group.Id, user));
        Assert.Equal(group.Id, Assert.Single(await groups.GetForUserAsync(user)).Id);

        // After removal the user's group list is empty again.
        await groups.RemoveMembershipAsync(group.Id, user);
        Assert.Empty(await groups.GetForUserAsync(user));
    }

    [Fact]
    public async Task User_group_lists_members_and_projects_and_deleting_it_removes_both_links()
    {
        var user = Guid.NewGuid().ToString();
        var project = await AddProjectAsync(Unique("U"), "Shared");
        await using var ctx = db.NewContext();
        var repository = new UserGroupRepository(ctx);
        var group = await repository.AddAsync(new UserGroup { Id = Guid.NewGuid(), Code = Unique("UG"), Name = "Customers", AllowedPages = ["studio"] });
        await repository.AddMemberAsync(group.Id, user);
        // Project access is added straight through the context, not through the repository, and
        // saved along with the membership.
        ctx.UserGroupProjectAccesses.Add(new UserGroupProjectAccess { UserGroupId = group.Id, ProjectId = project.Id });
        await ctx.SaveChangesAsync();

        Assert.Equal(user, Assert.Single(await repository.GetMembersAsync(group.Id)).UserId);
        // AllowedPages round-trips through the database unchanged.
        Assert.Equal(["studio"], Assert.Single(await repository.GetGroupsForUserAsync(user)).AllowedPages);
        var link = await ctx.UserGroupProjectAccesses.Where(a => a.UserGroupId == group.Id).Include(a => a.Project).SingleAsync();
        Assert.Equal(project.Code, link.Project!.Code);

        await repository.DeleteAsync(group);
        // A new context confirms that DeleteAsync removed the member and project-access rows from
        // the database, not only from ctx's tracker.
        await using var check = db.NewContext();
        Assert.False(await check.UserGroupMembers.AnyAsync(m => m.UserGroupId == group.Id));
        Assert.False(await check.UserGroupProjectAccesses.AnyAsync(a => a.UserGroupId == group.Id));
    }
}
