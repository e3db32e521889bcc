/*
 * Entity Framework Core migration against AppDbContext: Up creates the ProjectTableAccesses table,
 * holding permission flags and optional column names for each project and lookup-table pair, with
 * two cascading foreign keys and two indexes; Down drops the table again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyviRa.Infrastructure.Data;

#nullable disable

namespace SyviRa.Migrations.PostgreSql.Migrations
{
    /// <summary>
    /// Adds the table that links a project to lookup tables under an alias (ProjectTableAccesses),
    /// which the initial schema lacks.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20260921064800_AddProjectTableAccesses")]
    public partial class AddProjectTableAccesses : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The four Can flags and RecordOnGenerate are required booleans. The four
            // Record...Column names are nullable text, so a link may name none of them.
            migrationBuilder.CreateTable(
                name: "ProjectTableAccesses",
                columns: table => new
                {
                    ProjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    LookupTableId = table.Column<int>(type: "integer", nullable: false),
                    Alias = table.Column<string>(type: "text", nullable: false),
                    CanRead = table.Column<bool>(type: "boolean", nullable: false),
                    CanUpdate = table.Column<bool>(type: "boolean", nullable: false),
                    CanInsert = table.Column<bool>(type: "boolean", nullable: false),
                    CanDelete = table.Column<bool>(type: "boolean", nullable: false),
                    RecordOnGenerate = table.Column<bool>(type: "boolean", nullable: false),
                    RecordCustomerColumn = table.Column<string>(type: "text", nullable: true),
                    RecordLotColumn = table.Column<string>(type: "text", nullable: true),
                    RecordOutputColumn = table.Column<string>(type: "text", nullable: true),
                    RecordDateColumn = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The composite key lets a project link a given lookup table only once;
                    // inserting the same ProjectId and LookupTableId pair a second time fails.
                    table.PrimaryKey("PK_ProjectTableAccesses", x => new { x.ProjectId, x.LookupTableId });
                    // Deleting a lookup table deletes every access row that points at it.
                    table.ForeignKey(
                        name: "FK_ProjectTableAccesses_LookupTables_LookupTableId",
                        column: x => x.LookupTableId,
                        principalTable: "LookupTables",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a project likewise removes all of its access rows.
                    table.ForeignKey(
                        name: "FK_ProjectTableAccesses_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The primary key leads with ProjectId, so searches by LookupTableId alone, such as
            // the cascade from LookupTables, need this separate index.
            migrationBuilder.CreateIndex(
                name: "IX_ProjectTableAccesses_LookupTableId",
                table: "ProjectTableAccesses",
                column: "LookupTableId");

            // Within one project each alias names at most one lookup table, while different
            // projects may reuse the same alias.
            migrationBuilder.CreateIndex(
                name: "IX_ProjectTableAccesses_ProjectId_Alias",
                table: "ProjectTableAccesses",
                columns: new[] { "ProjectId", "Alias" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its keys and indexes, so Down needs no DropIndex
            // calls; any rows stored in the table are lost.
            migrationBuilder.DropTable(
                name: "ProjectTableAccesses");
        }
    }
}
