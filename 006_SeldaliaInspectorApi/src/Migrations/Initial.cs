using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Seldalia.InspectorApi.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses the initial migration by removing every table it created, including
            // the seed-history table. Rolling back past this migration therefore deletes all
            // stored data as well as the schema.
            migrationBuilder.DropTable(
                name: "__SeedHistory");

            migrationBuilder.DropTable(
                name: "app_setting");

            migrationBuilder.DropTable(
                name: "catalog_country");

            migrationBuilder.DropTable(
                name: "catalog_measurement");

            migrationBuilder.DropTable(
                name: "catalog_vatex");

            migrationBuilder.DropTable(
                name: "import_job_file");

            migrationBuilder.DropTable(
                name: "import_job_file_error");

            migrationBuilder.DropTable(
                name: "import_job_message");

            migrationBuilder.DropTable(
                name: "known_certificate");

            migrationBuilder.DropTable(
                name: "path");

            migrationBuilder.DropTable(
                name: "registry_discovered_cert");

            migrationBuilder.DropTable(
                name: "registry_file_content");

            migrationBuilder.DropTable(
                name: "schema_path_stats");

            migrationBuilder.DropTable(
                name: "schema_path_values");

            migrationBuilder.DropTable(
                name: "spv_signature");

            migrationBuilder.DropTable(
                name: "staging_file_diff");

            migrationBuilder.DropTable(
                name: "staging_file_error");

            migrationBuilder.DropTable(
                name: "staging_message");

            migrationBuilder.DropTable(
                name: "staging_signature");

            migrationBuilder.DropTable(
                name: "tracked_client");

            migrationBuilder.DropTable(
                name: "tracked_client_blacklist");

            // These five tables are dropped last, after every table listed above. Tables that
            // reference another table through a foreign key must be dropped before the table they
            // point to, so moving any of these five earlier could make the drop fail while the
            // referencing tables still exist.
            migrationBuilder.DropTable(
                name: "import_job");

            migrationBuilder.DropTable(
                name: "spv_message");

            migrationBuilder.DropTable(
                name: "staging_file");

            migrationBuilder.DropTable(
                name: "tracked_file");

            // registry_party_variant is dropped only after the registry tables listed above have
            // been dropped.
            migrationBuilder.DropTable(
                name: "registry_party_variant");
        }
    }
}
