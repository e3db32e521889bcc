/*
 * Entity Framework Core migration that drops the Billing column from the Product table in Up and
 * re-adds it as nullable text in Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260708064731_RemoveBillingFromProduct")]
    public partial class RemoveBillingFromProduct : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Any stored Billing values are lost here, and Down cannot restore them.
            migrationBuilder.DropColumn(
                name: "Billing",
                table: "Product");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get null and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "Billing",
                table: "Product",
                type: "text",
                nullable: true);
        }
    }
}
