using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyviRa.Infrastructure.Data;
#nullable disable

namespace SyviRa.Migrations.PostgreSql.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260921064745_InitialPostgreSql")]
    public partial class InitialPostgreSql : Migration
    {
    }
}
