/*
 * Creates the full PostgreSQL schema in one step: the ASP.NET Core Identity tables, refresh
 * tokens, two separate grouping schemes with memberships and project access, projects with their
 * captured model data, variables and dimension rules, document templates, and model instances with
 * their generated documents and generation jobs. Each foreign key is declared inline in its
 * CreateTable, so Up first creates the tables that reference nothing and then creates each table
 * only after every table it points at. All indexes are added once the tables exist. Down drops
 * child tables before their parents, so both methods must keep these orders when a table or key is
 * added.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace SyviRa.Migrations.PostgreSql.Migrations
{
    /// <inheritdoc />
    public partial class InitialPostgreSql : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Identity role table keyed by text. It references nothing, so it is created first. In
            // Down it can only be dropped after AspNetRoleClaims and AspNetUserRoles are gone.
            // NormalizedName is capped at 256 characters and is the column the unique
            // RoleNameIndex covers further down.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // Standard Identity user columns plus FullName, IsActive, CreatedAt and MetadataJson.
            // The key is text rather than uuid, so every foreign key to a user (claims, logins,
            // roles, tokens, RefreshTokens) is a text UserId. LockoutEnd is a DateTimeOffset
            // stored as timestamp with time zone, which keeps the instant but not the original
            // offset.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    FullName = table.Column<string>(type: "text", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    MetadataJson = table.Column<string>(type: "text", nullable: true),
                    UserName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "boolean", nullable: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: true),
                    SecurityStamp = table.Column<string>(type: "text", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "boolean", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            // Ids here are uuid columns with no database default, as for every uuid key in this
            // schema, so each insert must carry its own Id. Type and Format are stored as
            // integers. Name, Description, TemplateContent and ExpectedVariablesJson are NOT NULL
            // with no default, so an insert missing any of them fails. Deleting a template
            // cascades to ProjectDocumentTemplates and GeneratedDocuments.
            migrationBuilder.CreateTable(
                name: "DocumentTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Format = table.Column<int>(type: "integer", nullable: false),
                    DocxFilePath = table.Column<string>(type: "text", nullable: true),
                    TemplateContent = table.Column<string>(type: "text", nullable: false),
                    ExpectedVariablesJson = table.Column<string>(type: "text", nullable: false),
                    Category = table.Column<string>(type: "text", nullable: true),
                    DisplayOrder = table.Column<int>(type: "integer", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentTemplates", x => x.Id);
                });

            // Code is kept distinct across all groups by the unique IX_Groups_Code index. Both
            // JSON settings columns are NOT NULL text, and UpdatedAt may be null. Deleting a group
            // cascades to GroupMemberships and GroupProjectAccesses. The key from Projects has no
            // delete action, so deleting the group is rejected while any project still holds its
            // Id.
            migrationBuilder.CreateTable(
                name: "Groups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    IconUrl = table.Column<string>(type: "text", nullable: true),
                    WorkspacePath = table.Column<string>(type: "text", nullable: true),
                    SecuritySettingsJson = table.Column<string>(type: "text", nullable: false),
                    AutopilotSettingsJson = table.Column<string>(type: "text", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Groups", x => x.Id);
                });

            // Id is an integer identity column, the same as the claim tables. GroupId is a
            // nullable uuid with no foreign key and no index, which makes this the only GroupId
            // column here not checked against Groups. Deleting a group therefore leaves these rows
            // untouched.
            migrationBuilder.CreateTable(
                name: "LookupTables",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    GroupId = table.Column<Guid>(type: "uuid", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    DataJson = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LookupTables", x => x.Id);
                });

            // A grouping table kept apart from Groups, with its own unique Code index
            // (IX_UserGroups_Code). AllowedPages is a List<string> that Npgsql maps to a
            // PostgreSQL text[] array. It is NOT NULL, so a user group with no pages must store an
            // empty array, not null.
            migrationBuilder.CreateTable(
                name: "UserGroups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    IconUrl = table.Column<string>(type: "text", nullable: true),
                    AllowedPages = table.Column<List<string>>(type: "text[]", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserGroups", x => x.Id);
                });

            // From here on, every table has foreign keys to tables created above. Id is GENERATED
            // BY DEFAULT AS IDENTITY, so PostgreSQL assigns the next value when an insert omits Id
            // but still accepts an explicit one. An explicit value does not advance the identity
            // sequence, so a later generated value can collide with it.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    RoleId = table.Column<string>(type: "text", nullable: false),
                    ClaimType = table.Column<string>(type: "text", nullable: true),
                    ClaimValue = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // Cascade makes deleting an AspNetRoles row also delete that role's claims in
                    // the same statement. Without it, the role delete would fail while any claim
                    // still pointed at it.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The user-level counterpart of AspNetRoleClaims, with the same integer identity key.
            // Rows are found by UserId through IX_AspNetUserClaims_UserId, created below.
            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    UserId = table.Column<string>(type: "text", nullable: false),
                    ClaimType = table.Column<string>(type: "text", nullable: true),
                    ClaimValue = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Deleting a user removes all of that user's claims. The same cascade is set
                    // on logins, role links, tokens and refresh tokens, which are the next four
                    // tables.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links an external login provider account to a user. ProviderDisplayName is the only
            // column that may be null.
            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "text", nullable: false),
                    ProviderKey = table.Column<string>(type: "text", nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the pair (LoginProvider, ProviderKey), so one provider account
                    // can be linked to at most one user, while a user can hold many logins.
                    // Because the key leads with LoginProvider, lookups by UserId use the separate
                    // IX_AspNetUserLogins_UserId index instead.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A pure join table between users and roles, holding no data of its own.
            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    RoleId = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key stops a user from holding the same role twice. Because it
                    // leads with UserId, it also serves per-user lookups.
                    // IX_AspNetUserRoles_RoleId covers the other direction, listing the users of a
                    // role.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Both keys cascade. Deleting a role strips it from every user, and deleting a
                    // user removes all of that user's role links.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stores named token values per user and provider. Value may be null, but the three
            // key columns may not.
            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    LoginProvider = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // Keyed by (UserId, LoginProvider, Name), so there is one value per user,
                    // provider and token name. Storing the same three values again must update the
                    // row rather than insert a new one. The key leads with UserId, so per-user
                    // lookups can use it, and no separate UserId index is created for this table.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Token is NOT NULL and unique through IX_RefreshTokens_Token, so inserting a token
            // string that is already stored fails with a unique violation. RevokedAt is the only
            // nullable timestamp, and nothing in the schema ties it to ExpiresAt or CreatedAt.
            migrationBuilder.CreateTable(
                name: "RefreshTokens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<string>(type: "text", nullable: false),
                    Token = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    RevokedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RefreshTokens", x => x.Id);
                    // Deleting a user deletes all of that user's refresh tokens.
                    table.ForeignKey(
                        name: "FK_RefreshTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Membership of users in Groups. Only GroupId carries a foreign key. UserId is plain
            // text with no constraint to AspNetUsers, so the database does not check it, and
            // deleting a user leaves these rows in place.
            migrationBuilder.CreateTable(
                name: "GroupMemberships",
                columns: table => new
                {
                    GroupId = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The key (GroupId, UserId) allows each user at most once per group. No index
                    // on UserId alone is created, so finding one user's groups cannot use this
                    // key's leading column.
                    table.PrimaryKey("PK_GroupMemberships", x => new { x.GroupId, x.UserId });
                    // Deleting a group removes all of its membership rows.
                    table.ForeignKey(
                        name: "FK_GroupMemberships_Groups_GroupId",
                        column: x => x.GroupId,
                        principalTable: "Groups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Nearly every project-related table references this one. Code is unique through
            // IX_Projects_Code. Unlike Groups and DocumentTemplates, UpdatedAt is NOT NULL, so it
            // must already be set on insert. The three JSON text columns and CadEngine are NOT
            // NULL with no default, so they need a non-null value even when empty. All the
            // Published columns are nullable.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    GroupId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedBy = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Version = table.Column<int>(type: "integer", nullable: false),
                    IconUrl = table.Column<string>(type: "text", nullable: true),
                    BundleUrl = table.Column<string>(type: "text", nullable: true),
                    CadEngine = table.Column<string>(type: "text", nullable: false),
                    CadMasterPath = table.Column<string>(type: "text", nullable: true),
                    CadAssemblyMasterPath = table.Column<string>(type: "text", nullable: true),
                    CadParameterBindingsJson = table.Column<string>(type: "text", nullable: false),
                    CadFusionDocumentSetsJson = table.Column<string>(type: "text", nullable: false),
                    CadConfigurationsJson = table.Column<string>(type: "text", nullable: false),
                    GeneratePart = table.Column<bool>(type: "boolean", nullable: false),
                    GenerateAssembly = table.Column<bool>(type: "boolean", nullable: false),
                    GenerateDrawing = table.Column<bool>(type: "boolean", nullable: false),
                    OutputFormats = table.Column<string>(type: "text", nullable: true),
                    ModelsPath = table.Column<string>(type: "text", nullable: true),
                    OutputPath = table.Column<string>(type: "text", nullable: true),
                    NameByReferenceAndLot = table.Column<bool>(type: "boolean", nullable: false),
                    PublishedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    PublishedCustomerName = table.Column<string>(type: "text", nullable: true),
                    PublishedDomain = table.Column<string>(type: "text", nullable: true),
                    PublishedReservationId = table.Column<Guid>(type: "uuid", nullable: true),
                    PublishedGrantAccountId = table.Column<Guid>(type: "uuid", nullable: true),
                    PublishedGrantInstallationId = table.Column<Guid>(type: "uuid", nullable: true),
                    PublishedGrantValidUntil = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    PublishedGrantSignature = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Projects", x => x.Id);
                    // No onDelete is given, so this key gets ReferentialAction.NoAction. Deleting
                    // a group that any project still references is rejected, and projects with a
                    // null GroupId are not affected. Those projects' GroupId must be cleared or
                    // changed before such a group can be removed.
                    table.ForeignKey(
                        name: "FK_Projects_Groups_GroupId",
                        column: x => x.GroupId,
                        principalTable: "Groups",
                        principalColumn: "Id");
                });

            // Membership of users in UserGroups, parallel to GroupMemberships but timestamped in
            // AddedAt. As there, UserId has no foreign key to AspNetUsers and is not checked by
            // the database.
            migrationBuilder.CreateTable(
                name: "UserGroupMembers",
                columns: table => new
                {
                    UserGroupId = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<string>(type: "text", nullable: false),
                    AddedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The key (UserGroupId, UserId) allows each user at most once per user group.
                    // No separate UserId index is created below.
                    table.PrimaryKey("PK_UserGroupMembers", x => new { x.UserGroupId, x.UserId });
                    // Deleting a user group removes its member rows.
                    table.ForeignKey(
                        name: "FK_UserGroupMembers_UserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "UserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Model entries belonging to a project. Deleting the project cascades here and then on
            // to the five tables keyed by CapturedModelId, and through CapturedDimensions to
            // DimensionRules. IsMaster is a plain boolean, and nothing in the schema limits a
            // project to a single row with IsMaster set.
            migrationBuilder.CreateTable(
                name: "CapturedModels",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    RelativePath = table.Column<string>(type: "text", nullable: false),
                    DisplayName = table.Column<string>(type: "text", nullable: false),
                    DocumentType = table.Column<string>(type: "text", nullable: false),
                    Configuration = table.Column<string>(type: "text", nullable: true),
                    IsMaster = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CapturedModels", x => x.Id);
                    // Deleting the project deletes its captured models and everything hanging off
                    // them.
                    table.ForeignKey(
                        name: "FK_CapturedModels_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PathsJson is NOT NULL text. Token has no unique constraint and no index, unlike
            // RefreshTokens.Token, so the same token may appear on several rows, even within one
            // project.
            migrationBuilder.CreateTable(
                name: "CapturedReplacementModels",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    Token = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    PathsJson = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CapturedReplacementModels", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CapturedReplacementModels_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Grants a Groups row access to a project at an integer AccessLevel. The composite key
            // allows only one row per group and project, so changing the level means updating
            // AccessLevel rather than adding a second row.
            migrationBuilder.CreateTable(
                name: "GroupProjectAccesses",
                columns: table => new
                {
                    GroupId = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    AccessLevel = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with GroupId. Lookups from the project side use
                    // IX_GroupProjectAccesses_ProjectId, created below.
                    table.PrimaryKey("PK_GroupProjectAccesses", x => new { x.GroupId, x.ProjectId });
                    // Both keys cascade, so the access row disappears when either its group or its
                    // project is deleted. Deleting the group still fails, however, while
                    // Projects.GroupId points at it.
                    table.ForeignKey(
                        name: "FK_GroupProjectAccesses_Groups_GroupId",
                        column: x => x.GroupId,
                        principalTable: "Groups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_GroupProjectAccesses_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Instances of a project, holding input and computed values as JSON text together with
            // a status and nullable stage timestamps. IX_ModelInstances_Code is on Code alone, so
            // codes are unique across all projects: if one project has an instance coded A1, no
            // other project can use A1. InputValuesJson and ComputedValuesJson are NOT NULL.
            migrationBuilder.CreateTable(
                name: "ModelInstances",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    LotNumber = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    InputValuesJson = table.Column<string>(type: "text", nullable: false),
                    ComputedValuesJson = table.Column<string>(type: "text", nullable: false),
                    CalculatedVariablesJson = table.Column<string>(type: "text", nullable: true),
                    GeneratedFilesJson = table.Column<string>(type: "text", nullable: true),
                    ErrorMessage = table.Column<string>(type: "text", nullable: true),
                    CreatedBy = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    SubmittedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    GenerationStartedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    CompletedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModelInstances", x => x.Id);
                    // Deleting a project deletes its instances, and that delete in turn removes
                    // their GeneratedDocuments and GenerationJobs rows.
                    table.ForeignKey(
                        name: "FK_ModelInstances_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table linking projects to document templates. Its composite key allows each
            // template at most once per project.
            migrationBuilder.CreateTable(
                name: "ProjectDocumentTemplates",
                columns: table => new
                {
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    DocumentTemplateId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProjectDocumentTemplates", x => new { x.ProjectId, x.DocumentTemplateId });
                    // The full name
                    // FK_ProjectDocumentTemplates_DocumentTemplates_DocumentTemplateId is 64
                    // characters, one over the PostgreSQL identifier limit of 63. EF Core
                    // therefore shortened it to 63 characters ending in ~. Any later migration
                    // that drops or renames this key must use the shortened name exactly.
                    table.ForeignKey(
                        name: "FK_ProjectDocumentTemplates_DocumentTemplates_DocumentTemplate~",
                        column: x => x.DocumentTemplateId,
                        principalTable: "DocumentTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Both sides cascade, so removing either the project or the template removes
                    // the link row.
                    table.ForeignKey(
                        name: "FK_ProjectDocumentTemplates_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links a user group to a project. Unlike GroupProjectAccesses there is no access
            // level, so a row only says that the link exists.
            migrationBuilder.CreateTable(
                name: "UserGroupProjectAccesses",
                columns: table => new
                {
                    UserGroupId = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with UserGroupId. IX_UserGroupProjectAccesses_ProjectId covers
                    // lookups by project.
                    table.PrimaryKey("PK_UserGroupProjectAccesses", x => new { x.UserGroupId, x.ProjectId });
                    // Deleting the project removes its user-group links.
                    table.ForeignKey(
                        name: "FK_UserGroupProjectAccesses_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting the user group removes its project links as well as its member
                    // rows.
                    table.ForeignKey(
                        name: "FK_UserGroupProjectAccesses_UserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "UserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Project variables with an integer Type, optional DefaultValue and Expression, and an
            // integer EvaluationOrder. The only index is IX_Variables_ProjectId. No unique
            // constraint covers (ProjectId, Name) or EvaluationOrder, so the database accepts two
            // variables with the same name or order in one project.
            migrationBuilder.CreateTable(
                name: "Variables",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Label = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    DefaultValue = table.Column<string>(type: "text", nullable: true),
                    Expression = table.Column<string>(type: "text", nullable: true),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false),
                    IsReadOnly = table.Column<bool>(type: "boolean", nullable: false),
                    EvaluationOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Variables", x => x.Id);
                    // Deleting a project deletes all of its variables.
                    table.ForeignKey(
                        name: "FK_Variables_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DefaultValue and PropertyType are both text here, whereas CapturedDimensions stores
            // its DefaultValue as double precision. Code that reads both tables cannot treat the
            // two columns the same way.
            migrationBuilder.CreateTable(
                name: "CapturedCustomProperties",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CapturedModelId = table.Column<Guid>(type: "uuid", nullable: false),
                    SwName = table.Column<string>(type: "text", nullable: false),
                    Alias = table.Column<string>(type: "text", nullable: false),
                    PropertyType = table.Column<string>(type: "text", nullable: false),
                    Configuration = table.Column<string>(type: "text", nullable: true),
                    DefaultValue = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CapturedCustomProperties", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CapturedCustomProperties_CapturedModels_CapturedModelId",
                        column: x => x.CapturedModelId,
                        principalTable: "CapturedModels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DefaultValue is a NOT NULL double precision, so every dimension row needs a numeric
            // default, and Unit is NOT NULL text. This table is the principal for DimensionRules,
            // so Up creates it before DimensionRules and Down drops it after.
            migrationBuilder.CreateTable(
                name: "CapturedDimensions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CapturedModelId = table.Column<Guid>(type: "uuid", nullable: false),
                    SwName = table.Column<string>(type: "text", nullable: false),
                    Alias = table.Column<string>(type: "text", nullable: false),
                    Unit = table.Column<string>(type: "text", nullable: false),
                    SketchName = table.Column<string>(type: "text", nullable: true),
                    FeatureName = table.Column<string>(type: "text", nullable: true),
                    DefaultValue = table.Column<double>(type: "double precision", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CapturedDimensions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CapturedDimensions_CapturedModels_CapturedModelId",
                        column: x => x.CapturedModelId,
                        principalTable: "CapturedModels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ExportPdf and ExportDxf are separate NOT NULL booleans, so a drawing can have both,
            // either or neither set. SheetName is optional.
            migrationBuilder.CreateTable(
                name: "CapturedDrawings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CapturedModelId = table.Column<Guid>(type: "uuid", nullable: false),
                    RelativePath = table.Column<string>(type: "text", nullable: false),
                    DisplayName = table.Column<string>(type: "text", nullable: false),
                    ExportPdf = table.Column<bool>(type: "boolean", nullable: false),
                    ExportDxf = table.Column<bool>(type: "boolean", nullable: false),
                    SheetName = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CapturedDrawings", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CapturedDrawings_CapturedModels_CapturedModelId",
                        column: x => x.CapturedModelId,
                        principalTable: "CapturedModels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DefaultSuppressed is a NOT NULL boolean, while OperationOptionsJson may be null.
            migrationBuilder.CreateTable(
                name: "CapturedFeatures",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CapturedModelId = table.Column<Guid>(type: "uuid", nullable: false),
                    SwName = table.Column<string>(type: "text", nullable: false),
                    Alias = table.Column<string>(type: "text", nullable: false),
                    FeatureType = table.Column<string>(type: "text", nullable: false),
                    DefaultSuppressed = table.Column<bool>(type: "boolean", nullable: false),
                    OperationOptionsJson = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CapturedFeatures", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CapturedFeatures_CapturedModels_CapturedModelId",
                        column: x => x.CapturedModelId,
                        principalTable: "CapturedModels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Format is text here but an integer in DocumentTemplates and GeneratedDocuments, so
            // the values do not line up between tables. No unique constraint covers
            // (CapturedModelId, Format), so one model may have several rows for the same format.
            migrationBuilder.CreateTable(
                name: "CapturedFileFormats",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CapturedModelId = table.Column<Guid>(type: "uuid", nullable: false),
                    Format = table.Column<string>(type: "text", nullable: false),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    OptionsJson = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CapturedFileFormats", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CapturedFileFormats_CapturedModels_CapturedModelId",
                        column: x => x.CapturedModelId,
                        principalTable: "CapturedModels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Deleting either the template (through TemplateId) or the model instance deletes this
            // row. The cascade removes only the row and does nothing to the file at FilePath.
            // FileSizeBytes is bigint, so sizes above 2,147,483,647 bytes still fit.
            migrationBuilder.CreateTable(
                name: "GeneratedDocuments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ModelInstanceId = table.Column<Guid>(type: "uuid", nullable: false),
                    TemplateId = table.Column<Guid>(type: "uuid", nullable: false),
                    FilePath = table.Column<string>(type: "text", nullable: false),
                    Format = table.Column<int>(type: "integer", nullable: false),
                    FileSizeBytes = table.Column<long>(type: "bigint", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GeneratedDocuments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_GeneratedDocuments_DocumentTemplates_TemplateId",
                        column: x => x.TemplateId,
                        principalTable: "DocumentTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_GeneratedDocuments_ModelInstances_ModelInstanceId",
                        column: x => x.ModelInstanceId,
                        principalTable: "ModelInstances",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ModelInstanceId is not unique, so one instance can have many job rows. ProjectCode
            // and CadEngine are plain text, not foreign keys, so the database neither checks them
            // against Projects nor changes them when the project changes. LockedAt, WorkerId and
            // ExecutionId are nullable, and the only index is IX_GenerationJobs_ModelInstanceId.
            migrationBuilder.CreateTable(
                name: "GenerationJobs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ModelInstanceId = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectCode = table.Column<string>(type: "text", nullable: false),
                    CadEngine = table.Column<string>(type: "text", nullable: false),
                    CadConfigurationJson = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    InputVariablesJson = table.Column<string>(type: "text", nullable: false),
                    CalculatedVariablesJson = table.Column<string>(type: "text", nullable: true),
                    GeneratedFilesJson = table.Column<string>(type: "text", nullable: true),
                    ErrorMessage = table.Column<string>(type: "text", nullable: true),
                    StackTrace = table.Column<string>(type: "text", nullable: true),
                    CreatedBy = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    FinishedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    LockedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    WorkerId = table.Column<string>(type: "text", nullable: true),
                    ExecutionId = table.Column<Guid>(type: "uuid", nullable: true)
                },
                constraints: table =>
                {
                    // Deleting a model instance deletes all of its jobs, including ones whose
                    // StartedAt is set and FinishedAt is still null.
                    table.PrimaryKey("PK_GenerationJobs", x => x.Id);
                    table.ForeignKey(
                        name: "FK_GenerationJobs_ModelInstances_ModelInstanceId",
                        column: x => x.ModelInstanceId,
                        principalTable: "ModelInstances",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // References both a project and a captured dimension. Deleting a project reaches these
            // rows by two cascade paths: directly, and through CapturedModels then
            // CapturedDimensions. PostgreSQL accepts the two paths and removes each row once.
            // Nothing in the schema requires the dimension to belong to the same project as
            // ProjectId.
            migrationBuilder.CreateTable(
                name: "DimensionRules",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    CapturedDimensionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Expression = table.Column<string>(type: "text", nullable: true),
                    LastTestedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    LastTestResult = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DimensionRules", x => x.Id);
                    // This key is why DimensionRules is created after CapturedDimensions, which is
                    // itself created only after CapturedModels.
                    table.ForeignKey(
                        name: "FK_DimensionRules_CapturedDimensions_CapturedDimensionId",
                        column: x => x.CapturedDimensionId,
                        principalTable: "CapturedDimensions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // This second cascade from Projects means the rule goes even when its
                    // dimension row would otherwise survive.
                    table.ForeignKey(
                        name: "FK_DimensionRules_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes are created only after every table exists. PostgreSQL does not index foreign
            // key columns on its own, so each plain index on a key column lets joins, and
            // cascading deletes from the parent, find child rows without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // Unique on the nullable NormalizedName. PostgreSQL treats NULLs as distinct in a
            // unique index by default, so any number of roles may have a null normalized name,
            // while two roles that both normalize to ADMIN are rejected.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true);

            // Supports per-user claim lookups and the cascade from AspNetUsers.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            // Covers the RoleId side of AspNetUserRoles, which the (UserId, RoleId) key cannot
            // serve by its leading column.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // Not unique, so the database accepts two users with the same NormalizedEmail.
            // UserNameIndex is the only uniqueness rule among users.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            // Unique on the nullable NormalizedUserName. Several users with a null value are
            // allowed, but two equal non-null values are rejected.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true);

            // This index and the next four give each child of CapturedModels an index on
            // CapturedModelId, so the cascade from a deleted model finds its rows directly.
            migrationBuilder.CreateIndex(
                name: "IX_CapturedCustomProperties_CapturedModelId",
                table: "CapturedCustomProperties",
                column: "CapturedModelId");

            migrationBuilder.CreateIndex(
                name: "IX_CapturedDimensions_CapturedModelId",
                table: "CapturedDimensions",
                column: "CapturedModelId");

            migrationBuilder.CreateIndex(
                name: "IX_CapturedDrawings_CapturedModelId",
                table: "CapturedDrawings",
                column: "CapturedModelId");

            migrationBuilder.CreateIndex(
                name: "IX_CapturedFeatures_CapturedModelId",
                table: "CapturedFeatures",
                column: "CapturedModelId");

            migrationBuilder.CreateIndex(
                name: "IX_CapturedFileFormats_CapturedModelId",
                table: "CapturedFileFormats",
                column: "CapturedModelId");

            // Used by the cascade from Projects into CapturedModels, which then fans out to the
            // child tables above.
            migrationBuilder.CreateIndex(
                name: "IX_CapturedModels_ProjectId",
                table: "CapturedModels",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_CapturedReplacementModels_ProjectId",
                table: "CapturedReplacementModels",
                column: "ProjectId");

            // DimensionRules gets one index per foreign key, covering both of its cascade paths.
            migrationBuilder.CreateIndex(
                name: "IX_DimensionRules_CapturedDimensionId",
                table: "DimensionRules",
                column: "CapturedDimensionId");

            migrationBuilder.CreateIndex(
                name: "IX_DimensionRules_ProjectId",
                table: "DimensionRules",
                column: "ProjectId");

            // The two GeneratedDocuments indexes match its two cascading keys, to ModelInstances
            // and to DocumentTemplates.
            migrationBuilder.CreateIndex(
                name: "IX_GeneratedDocuments_ModelInstanceId",
                table: "GeneratedDocuments",
                column: "ModelInstanceId");

            migrationBuilder.CreateIndex(
                name: "IX_GeneratedDocuments_TemplateId",
                table: "GeneratedDocuments",
                column: "TemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_GenerationJobs_ModelInstanceId",
                table: "GenerationJobs",
                column: "ModelInstanceId");

            // ProjectId is the second column of the GroupProjectAccesses key, so it gets its own
            // index here.
            migrationBuilder.CreateIndex(
                name: "IX_GroupProjectAccesses_ProjectId",
                table: "GroupProjectAccesses",
                column: "ProjectId");

            // Code is NOT NULL and unique. The comparison follows the column's collation, so under
            // a deterministic collation ABC and abc count as different codes.
            migrationBuilder.CreateIndex(
                name: "IX_Groups_Code",
                table: "Groups",
                column: "Code",
                unique: true);

            // Makes instance codes unique across all projects, not per project.
            migrationBuilder.CreateIndex(
                name: "IX_ModelInstances_Code",
                table: "ModelInstances",
                column: "Code",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ModelInstances_ProjectId",
                table: "ModelInstances",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_ProjectDocumentTemplates_DocumentTemplateId",
                table: "ProjectDocumentTemplates",
                column: "DocumentTemplateId");

            // Project codes are unique across the whole table. This table has no soft-delete
            // column, so a code only becomes free once the row is gone.
            migrationBuilder.CreateIndex(
                name: "IX_Projects_Code",
                table: "Projects",
                column: "Code",
                unique: true);

            // Supports filtering projects by group and the NoAction check run when a group is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Projects_GroupId",
                table: "Projects",
                column: "GroupId");

            // Unique on Token, so a lookup by token string returns at most one row, and duplicate
            // inserts fail.
            migrationBuilder.CreateIndex(
                name: "IX_RefreshTokens_Token",
                table: "RefreshTokens",
                column: "Token",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_RefreshTokens_UserId",
                table: "RefreshTokens",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_UserGroupProjectAccesses_ProjectId",
                table: "UserGroupProjectAccesses",
                column: "ProjectId");

            // The UserGroups code space is separate from the Groups code space, so the same code
            // may appear in both tables.
            migrationBuilder.CreateIndex(
                name: "IX_UserGroups_Code",
                table: "UserGroups",
                column: "Code",
                unique: true);

            // Last index of Up. Variables are found by project through it, and the cascade from
            // Projects uses it.
            migrationBuilder.CreateIndex(
                name: "IX_Variables_ProjectId",
                table: "Variables",
                column: "ProjectId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // DropTable issues a plain DROP TABLE, which PostgreSQL refuses while another table's
            // foreign key still points at the table. So Down removes tables that no other table
            // references first, and each table's own indexes and keys go with it.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            migrationBuilder.DropTable(
                name: "CapturedCustomProperties");

            migrationBuilder.DropTable(
                name: "CapturedDrawings");

            migrationBuilder.DropTable(
                name: "CapturedFeatures");

            migrationBuilder.DropTable(
                name: "CapturedFileFormats");

            migrationBuilder.DropTable(
                name: "CapturedReplacementModels");

            // Must go before CapturedDimensions, which it references.
            migrationBuilder.DropTable(
                name: "DimensionRules");

            // Dropped before ModelInstances and DocumentTemplates, both of which it references.
            migrationBuilder.DropTable(
                name: "GeneratedDocuments");

            // Dropped before ModelInstances, which it references.
            migrationBuilder.DropTable(
                name: "GenerationJobs");

            // Dropped before Groups, its only foreign key target.
            migrationBuilder.DropTable(
                name: "GroupMemberships");

            migrationBuilder.DropTable(
                name: "GroupProjectAccesses");

            // Has no foreign keys in either direction, so its place in this order does not matter.
            migrationBuilder.DropTable(
                name: "LookupTables");

            // Dropped before both Projects and DocumentTemplates.
            migrationBuilder.DropTable(
                name: "ProjectDocumentTemplates");

            // Dropped before AspNetUsers, which it references.
            migrationBuilder.DropTable(
                name: "RefreshTokens");

            migrationBuilder.DropTable(
                name: "UserGroupMembers");

            // Dropped before UserGroups and Projects.
            migrationBuilder.DropTable(
                name: "UserGroupProjectAccesses");

            migrationBuilder.DropTable(
                name: "Variables");

            // The second tier starts here. Dropping AspNetRoles works only because
            // AspNetRoleClaims and AspNetUserRoles are already gone.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            // All five user-owned tables were dropped above, so no key still points here.
            migrationBuilder.DropTable(
                name: "AspNetUsers");

            // DimensionRules is gone, and this table references CapturedModels, so it has to be
            // dropped before CapturedModels.
            migrationBuilder.DropTable(
                name: "CapturedDimensions");

            // Its GeneratedDocuments and GenerationJobs rows went first, and it references
            // Projects, so it is dropped before Projects.
            migrationBuilder.DropTable(
                name: "ModelInstances");

            // Both GeneratedDocuments and ProjectDocumentTemplates are gone by now.
            migrationBuilder.DropTable(
                name: "DocumentTemplates");

            // Dropped after UserGroupMembers and UserGroupProjectAccesses, the two tables that
            // referenced it.
            migrationBuilder.DropTable(
                name: "UserGroups");

            // All five child tables and CapturedDimensions are gone by now. It references
            // Projects, so it must be dropped before Projects.
            migrationBuilder.DropTable(
                name: "CapturedModels");

            // Every table with a ProjectId key has been dropped by now. Projects still references
            // Groups, so it goes before Groups.
            migrationBuilder.DropTable(
                name: "Projects");

            // Dropped last, because Projects, GroupMemberships and GroupProjectAccesses all
            // referenced it.
            migrationBuilder.DropTable(
                name: "Groups");
        }
    }
}
