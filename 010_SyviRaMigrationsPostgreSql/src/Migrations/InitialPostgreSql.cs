using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SyviRa.Migrations.PostgreSql.Migrations
{
    /// <inheritdoc />
    public partial class InitialPostgreSql : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped in an order where each one goes before any table it may
            // reference. PostgreSQL refuses to drop a table that a remaining foreign key still
            // points to, so moving a drop earlier can make this rollback fail partway.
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

            migrationBuilder.DropTable(
                name: "DimensionRules");

            migrationBuilder.DropTable(
                name: "GeneratedDocuments");

            migrationBuilder.DropTable(
                name: "GenerationJobs");

            migrationBuilder.DropTable(
                name: "GroupMemberships");

            migrationBuilder.DropTable(
                name: "GroupProjectAccesses");

            migrationBuilder.DropTable(
                name: "LookupTables");

            migrationBuilder.DropTable(
                name: "ProjectDocumentTemplates");

            migrationBuilder.DropTable(
                name: "RefreshTokens");

            migrationBuilder.DropTable(
                name: "UserGroupMembers");

            migrationBuilder.DropTable(
                name: "UserGroupProjectAccesses");

            migrationBuilder.DropTable(
                name: "Variables");

            // The identity role and user tables come after the claim, login, role-link and token
            // tables that point at them.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "AspNetUsers");

            // This comes after the captured feature, drawing and property tables, which may
            // reference dimensions.
            migrationBuilder.DropTable(
                name: "CapturedDimensions");

            migrationBuilder.DropTable(
                name: "ModelInstances");

            migrationBuilder.DropTable(
                name: "DocumentTemplates");

            migrationBuilder.DropTable(
                name: "UserGroups");

            // Captured models are dropped only after every captured child table and model
            // instance.
            migrationBuilder.DropTable(
                name: "CapturedModels");

            migrationBuilder.DropTable(
                name: "Projects");

            // Groups go last because membership and access tables refer to them.
            migrationBuilder.DropTable(
                name: "Groups");
        }
    }
}
