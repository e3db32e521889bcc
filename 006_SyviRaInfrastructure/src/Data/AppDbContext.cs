using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Identity;

namespace SyviRa.Infrastructure.Data;

/// <summary>
/// The application's PostgreSQL database: the Identity tables plus the project, capture, rule,
/// job, document, group and table data.
/// </summary>
public class AppDbContext : IdentityDbContext<ApplicationUser>
{
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
    {
    }

    public DbSet<Project> Projects => Set<Project>();
    public DbSet<Variable> Variables => Set<Variable>();
    public DbSet<ModelInstance> ModelInstances => Set<ModelInstance>();
    public DbSet<GenerationJob> GenerationJobs => Set<GenerationJob>();
    public DbSet<GeneratedDocument> GeneratedDocuments => Set<GeneratedDocument>();
    public DbSet<DocumentTemplate> DocumentTemplates => Set<DocumentTemplate>();
    public DbSet<ProjectDocumentTemplate> ProjectDocumentTemplates => Set<ProjectDocumentTemplate>();
    public DbSet<Group> Groups => Set<Group>();
    public DbSet<GroupMembership> GroupMemberships => Set<GroupMembership>();
    public DbSet<GroupProjectAccess> GroupProjectAccesses => Set<GroupProjectAccess>();
    public DbSet<UserGroup> UserGroups => Set<UserGroup>();
    public DbSet<UserGroupMember> UserGroupMembers => Set<UserGroupMember>();
    public DbSet<UserGroupProjectAccess> UserGroupProjectAccesses => Set<UserGroupProjectAccess>();
    public DbSet<LookupTable> LookupTables => Set<LookupTable>();
    public DbSet<ProjectTableAccess> ProjectTableAccesses => Set<ProjectTableAccess>();
    public DbSet<CapturedModel> CapturedModels => Set<CapturedModel>();
    public DbSet<CapturedDimension> CapturedDimensions => Set<CapturedDimension>();
    public DbSet<CapturedFeature> CapturedFeatures => Set<CapturedFeature>();
    public DbSet<CapturedCustomProperty> CapturedCustomProperties => Set<CapturedCustomProperty>();
    public DbSet<CapturedDrawing> CapturedDrawings => Set<CapturedDrawing>();
    public DbSet<CapturedFileFormat> CapturedFileFormats => Set<CapturedFileFormat>();
    public DbSet<CapturedReplacementModel> CapturedReplacementModels => Set<CapturedReplacementModel>();
    public DbSet<DimensionRule> DimensionRules => Set<DimensionRule>();
    public DbSet<RefreshToken> RefreshTokens => Set<RefreshToken>();

    /// <summary>
    /// Detaches the tracked copy of a model instance, so that the next read loads the row that an
    /// ExecuteUpdate has just written instead of the stale tracked values.
    /// </summary>
    public void InvalidateCache(Guid modelInstanceId)
    {
        foreach (var entry in ChangeTracker.Entries<ModelInstance>()
                     .Where(e => e.Entity.Id == modelInstanceId).ToList())
            entry.State = EntityState.Detached;
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        // Codes are looked up one row at a time (GetByCodeAsync, CodeExistsAsync).
        builder.Entity<Project>().HasIndex(p => p.Code).IsUnique();
        builder.Entity<ModelInstance>().HasIndex(m => m.Code).IsUnique();
        builder.Entity<Group>().HasIndex(g => g.Code).IsUnique();
        builder.Entity<UserGroup>().HasIndex(g => g.Code).IsUnique();

        // Membership and access rows: one per pair, removed with the group or project they link.
        builder.Entity<GroupMembership>(e =>
        {
            e.HasKey(m => new { m.GroupId, m.UserId });
            e.HasOne<Group>().WithMany().HasForeignKey(m => m.GroupId);
        });
        builder.Entity<GroupProjectAccess>(e =>
        {
            e.HasKey(a => new { a.GroupId, a.ProjectId });
            e.HasOne<Group>().WithMany().HasForeignKey(a => a.GroupId);
            e.HasOne(a => a.Project).WithMany().HasForeignKey(a => a.ProjectId);
        });
        builder.Entity<UserGroupMember>(e =>
        {
            e.HasKey(m => new { m.UserGroupId, m.UserId });
            e.HasOne<UserGroup>().WithMany().HasForeignKey(m => m.UserGroupId);
        });
        builder.Entity<UserGroupProjectAccess>(e =>
        {
            e.HasKey(a => new { a.UserGroupId, a.ProjectId });
            e.HasOne<UserGroup>().WithMany().HasForeignKey(a => a.UserGroupId);
            e.HasOne(a => a.Project).WithMany().HasForeignKey(a => a.ProjectId);
        });
        builder.Entity<ProjectDocumentTemplate>(e =>
        {
            e.HasKey(t => new { t.ProjectId, t.DocumentTemplateId });
            e.HasOne<Project>().WithMany().HasForeignKey(t => t.ProjectId);
            e.HasOne(t => t.DocumentTemplate).WithMany().HasForeignKey(t => t.DocumentTemplateId);
        });

        // LookupTable keeps an int identity key (routes use {id:int}).
        builder.Entity<LookupTable>().Property(t => t.Id).UseIdentityByDefaultColumn();
        builder.Entity<ProjectTableAccess>(e =>
        {
            e.HasKey(a => new { a.ProjectId, a.LookupTableId });
            e.HasIndex(a => new { a.ProjectId, a.Alias }).IsUnique();
            e.HasOne<Project>().WithMany().HasForeignKey(a => a.ProjectId);
            e.HasOne<LookupTable>().WithMany().HasForeignKey(a => a.LookupTableId);
        });

        // The variable editor's optimistic check (VariablesController.UpdateVariable): the UPDATE
        // matches the UpdatedAt the client read, compared in PostgreSQL at its microsecond precision.
        builder.Entity<Variable>().Property(v => v.UpdatedAt).IsConcurrencyToken();

        builder.Entity<RefreshToken>(e =>
        {
            e.HasIndex(t => t.Token).IsUnique();
            e.HasOne(t => t.User).WithMany().HasForeignKey(t => t.UserId);
        });
    }
}
