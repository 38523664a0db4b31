using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Seldalia.InspectorApi.Migrations
{
    [DbContext(typeof(InspectorDbContext))]
    [Migration("20250101000000_Initial")]
    public partial class Initial : Migration
    {
    }
}
