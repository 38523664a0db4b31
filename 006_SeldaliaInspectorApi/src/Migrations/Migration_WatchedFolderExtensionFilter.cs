/*
 * Adds a non-nullable text column "extension_filter" to the "path" table when migrating up, and
 * drops it when migrating down.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Seldalia.InspectorApi.Migrations
{
    /// <inheritdoc />
    public partial class Migration_WatchedFolderExtensionFilter : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive the default, a JSON-style array string of two extensions,
            // because a non-nullable column needs a value for them.
            migrationBuilder.AddColumn<string>(
                name: "extension_filter",
                table: "path",
                type: "TEXT",
                nullable: false,
                defaultValue: "[\".xml\", \".zip\"]");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored filter values are lost here, and migrating up again restores only the
            // default.
            migrationBuilder.DropColumn(
                name: "extension_filter",
                table: "path");
        }
    }
}
