using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using SyviRa.Infrastructure.Data;

#nullable disable

namespace SyviRa.Infrastructure.Migrations
{
    public partial class AddGroupsAndMemberships : Migration
    {
    }
}
