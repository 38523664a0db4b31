/*
 * Creates the whole SQLite schema for the inspector API in one EF Core migration and removes it
 * again. Up first creates the tables that reference no other table. It then creates the four
 * tables that hold foreign keys (spv_message, import_job_file, staging_file_diff,
 * import_job_message), each after the tables it points to, and builds every index only once all
 * tables exist. Down drops the dependent tables before import_job, spv_message, staging_file,
 * tracked_file and registry_party_variant, so no drop leaves a foreign key aimed at a missing
 * table. Every text column except spv_message.embedded_files and the date and time columns uses
 * SQLite's NOCASE collation, so equality, sorting, primary keys and unique indexes ignore ASCII
 * letter case.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Seldalia.InspectorApi.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The id is a Guid stored as text with no autoincrement, so the inserting code must
            // supply each id; under NOCASE, two Guid strings that differ only in the case of their
            // hex letters count as the same key. SQLite does not enforce the maxLength of 200 on
            // seed_key, because the column is declared as plain TEXT, so any length limit has to
            // be checked before writing.
            migrationBuilder.CreateTable(
                name: "__SeedHistory",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    seed_key = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false, collation: "NOCASE"),
                    applied_at_utc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    hash_value = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // Keying on id alone lets the same seed_key appear in any number of rows, each
                    // with its own applied_at_utc; the non-unique index on that pair is built at
                    // the end of Up.
                    table.PrimaryKey("pk___seed_history", x => x.id);
                });

            // A key/value table whose primary key is the key text itself. With NOCASE, writing
            // "Theme" when "theme" already exists hits the existing row instead of adding a second
            // one. value may be null, so a key stored with a null value is a different state from
            // a key that is absent.
            migrationBuilder.CreateTable(
                name: "app_setting",
                columns: table => new
                {
                    key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    value = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // The primary key is text, so rows have no numeric id and are found only by
                    // their key string.
                    table.PrimaryKey("pk_app_setting", x => x.key);
                });

            // group and order are SQL keywords. EF Core quotes identifiers in the SQL it
            // generates, but any hand-written query against this table must quote them too. The
            // maxLength of 3 on iso_code is metadata only: the declared type is plain TEXT, so
            // SQLite stores longer values without complaint.
            migrationBuilder.CreateTable(
                name: "catalog_country",
                columns: table => new
                {
                    iso_code = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false, collation: "NOCASE"),
                    romanian_short = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    romanian_long = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    group = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    order = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Because of NOCASE, "RO" and "ro" address the same country row, and inserting
                    // both fails on this key.
                    table.PrimaryKey("pk_catalog_country", x => x.iso_code);
                });

            // Only code and order are required; every name and abbreviation column may be null, so
            // readers of this catalog have to allow for rows that carry only a code and an order.
            // As elsewhere, the maxLength of 10 is not checked by SQLite.
            migrationBuilder.CreateTable(
                name: "catalog_measurement",
                columns: table => new
                {
                    code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false, collation: "NOCASE"),
                    order = table.Column<int>(type: "INTEGER", nullable: false),
                    name_theirs_en = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    name_theirs_ro = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    name_ours_en = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    name_ours_ro = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    abbreviation_ro = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    abbreviation_en = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // The code is the key and is compared ignoring case, so two codes that differ
                    // only in letter case cannot coexist.
                    table.PrimaryKey("pk_catalog_measurement", x => x.code);
                });

            // Every column except code is nullable, so a row with only a code is valid; the
            // maxLength of 50 on code is not enforced by the TEXT column.
            migrationBuilder.CreateTable(
                name: "catalog_vatex",
                columns: table => new
                {
                    code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    name_ro = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    name_en = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    description_ro = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    description_en = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // Lookups by code use this key, and with NOCASE they match regardless of the
                    // letter case the caller passes.
                    table.PrimaryKey("pk_catalog_vatex", x => x.code);
                });

            // The Sqlite:Autoincrement annotation makes id an INTEGER PRIMARY KEY AUTOINCREMENT,
            // so SQLite assigns the ids, and through its sqlite_sequence table it never hands out
            // an id used before, even after the highest row is deleted. started_at may be null
            // while saved_at is always required. The two counts and duration_ms are non-null
            // numbers.
            migrationBuilder.CreateTable(
                name: "import_job",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    stats_json = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    discovered_files = table.Column<int>(type: "INTEGER", nullable: false),
                    total_errors = table.Column<int>(type: "INTEGER", nullable: false),
                    started_at = table.Column<DateTime>(type: "TEXT", nullable: true),
                    saved_at = table.Column<DateTime>(type: "TEXT", nullable: false),
                    duration_ms = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Both import_job_file and import_job_message point here with cascading
                    // deletes, so removing a job also removes its link rows in those two tables.
                    table.PrimaryKey("pk_import_job", x => x.id);
                });

            // import_job_id is required but has no foreign key constraint. The database therefore
            // neither checks that the job exists nor removes these rows when the job is deleted,
            // unlike import_job_file. hash, size and file_type are nullable here but required in
            // staging_file and tracked_file.
            migrationBuilder.CreateTable(
                name: "import_job_file_error",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    import_job_id = table.Column<long>(type: "INTEGER", nullable: false),
                    error_type = table.Column<int>(type: "INTEGER", nullable: false),
                    key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    depth = table.Column<int>(type: "INTEGER", nullable: false),
                    path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    path_list_json = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    hash = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    size = table.Column<int>(type: "INTEGER", nullable: true),
                    file_type = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Each error row gets its own autoincrement id, so the same key or path can be
                    // recorded several times for one job.
                    table.PrimaryKey("pk_import_job_file_error", x => x.id);
                });

            // valid_from, valid_to and created_at are DateTime values stored as TEXT. SQL range
            // filters on them compare strings, which order like the dates only while every value
            // uses the same text format. source is a plain integer; the database keeps no names
            // for its values, so their meaning lives in the reading code.
            migrationBuilder.CreateTable(
                name: "known_certificate",
                columns: table => new
                {
                    thumbprint = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    serial_number = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    issuer_name = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    issuer_org = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    subject_name = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    subject_org = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    valid_from = table.Column<DateTime>(type: "TEXT", nullable: false),
                    valid_to = table.Column<DateTime>(type: "TEXT", nullable: false),
                    cert_base64 = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false),
                    source = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The thumbprint is the key and is compared ignoring case, so a thumbprint
                    // written in upper-case hex and the same one in lower case are one
                    // certificate.
                    table.PrimaryKey("pk_known_certificate", x => x.thumbprint);
                });

            // Unlike the other autoincrement tables, id is a 32-bit int. Neither display_path nor
            // normalized_path has an index or unique constraint, so the database accepts the same
            // normalized path many times, and a lookup by path reads the whole table.
            migrationBuilder.CreateTable(
                name: "path",
                columns: table => new
                {
                    id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    display_path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    normalized_path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // id is the only key, so uniqueness of a path, if it is needed, has to be kept
                    // by the code that writes here.
                    table.PrimaryKey("pk_path", x => x.id);
                });

            // Has the same certificate columns as known_certificate but no created_at or source.
            // Nothing in the schema links the two tables, so one thumbprint can sit in both with
            // different contents.
            migrationBuilder.CreateTable(
                name: "registry_discovered_cert",
                columns: table => new
                {
                    thumbprint = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    serial_number = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    issuer_name = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    issuer_org = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    subject_name = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    subject_org = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    valid_from = table.Column<DateTime>(type: "TEXT", nullable: false),
                    valid_to = table.Column<DateTime>(type: "TEXT", nullable: false),
                    cert_base64 = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // Keyed by thumbprint, ignoring case, so the table holds at most one row per
                    // certificate thumbprint.
                    table.PrimaryKey("pk_registry_discovered_cert", x => x.thumbprint);
                });

            // content is a required BLOB. raw_length and store_length are separate required
            // numbers, and storage_format is a plain integer code interpreted by the reading code.
            // The two reference columns are optional.
            migrationBuilder.CreateTable(
                name: "registry_file_content",
                columns: table => new
                {
                    hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    content = table.Column<byte[]>(type: "BLOB", nullable: false),
                    raw_length = table.Column<long>(type: "INTEGER", nullable: false),
                    store_length = table.Column<long>(type: "INTEGER", nullable: false),
                    storage_format = table.Column<int>(type: "INTEGER", nullable: false),
                    reference_file_name = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    reference_last_modified = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is hash, so at most one content row exists per hash value, compared
                    // ignoring case; a second insert with the same hash fails instead of storing
                    // another copy.
                    table.PrimaryKey("pk_registry_file_content", x => x.hash);
                });

            // fiscal_id, legal_name, country_code, key and key_type are required; the other
            // identifiers and legal_form are optional. key and key_type get non-unique indexes at
            // the end of Up, so many variants may share one key.
            migrationBuilder.CreateTable(
                name: "registry_party_variant",
                columns: table => new
                {
                    hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    key_type = table.Column<int>(type: "INTEGER", nullable: false),
                    fiscal_id = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    trade_registry_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    misc_company_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    legal_name = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    legal_form = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    country_code = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // spv_message.buyer_hash and seller_hash reference this key with ON DELETE
                    // CASCADE. Deleting one variant therefore deletes every message that names it
                    // as either buyer or seller, and through import_job_message also those
                    // messages' job links.
                    table.PrimaryKey("pk_registry_party_variant", x => x.hash);
                });

            // message_id has no foreign key to spv_message, so these rows are neither checked
            // against nor removed with the message they name.
            migrationBuilder.CreateTable(
                name: "schema_path_stats",
                columns: table => new
                {
                    message_id = table.Column<long>(type: "INTEGER", nullable: false),
                    path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    min_count = table.Column<int>(type: "INTEGER", nullable: false),
                    max_count = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows only one row per message_id and path pair, with
                    // path compared ignoring case. For example, message 7 with path "a/b" and
                    // message 7 with "A/B" collide. Because message_id comes first, lookups by
                    // message_id alone can use the key's index.
                    table.PrimaryKey("pk_schema_path_stats", x => new { x.message_id, x.path });
                });

            // Unlike schema_path_stats, the key is a separate autoincrement id. The same
            // message_id and path can therefore hold many rows, one per value, and value itself
            // may be null. There is no index on message_id or path.
            migrationBuilder.CreateTable(
                name: "schema_path_values",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    message_id = table.Column<long>(type: "INTEGER", nullable: false),
                    path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    value = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // The surrogate id is the only uniqueness rule here, so duplicate message_id,
                    // path and value triples are accepted.
                    table.PrimaryKey("pk_schema_path_values", x => x.id);
                });

            // is_valid_envelope is a bool stored as INTEGER 0 or 1. doc_hash and cert_thumb have
            // no foreign keys, so they need not match rows in spv_message or known_certificate.
            // The table gets two composite indexes at the end of Up.
            migrationBuilder.CreateTable(
                name: "spv_signature",
                columns: table => new
                {
                    hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    doc_hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    is_valid_envelope = table.Column<bool>(type: "INTEGER", nullable: false),
                    cert_thumb = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by hash alone, so a signature hash can be stored only once across all
                    // documents, unlike staging_signature, which allows one row per correlation
                    // id.
                    table.PrimaryKey("pk_spv_signature", x => x.hash);
                });

            // correlation_id groups the rows written together and has no index. last_write_time is
            // a DateTime and last_write_date a DateOnly, both optional and both stored as text.
            // size is a 32-bit int, so the largest size it can carry is 2,147,483,647.
            migrationBuilder.CreateTable(
                name: "staging_file",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    correlation_id = table.Column<Guid>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    depth = table.Column<int>(type: "INTEGER", nullable: false),
                    path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    root_key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    size = table.Column<int>(type: "INTEGER", nullable: false),
                    file_type = table.Column<int>(type: "INTEGER", nullable: false),
                    upload_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    download_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    last_write_time = table.Column<DateTime>(type: "TEXT", nullable: true),
                    last_write_date = table.Column<DateOnly>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // staging_file_diff points here by staging_file_id without a cascade, so
                    // staging files that still have diff rows cannot simply be deleted while
                    // foreign key checks are on.
                    table.PrimaryKey("pk_staging_file", x => x.id);
                });

            // Mirrors import_job_file_error but is grouped by correlation_id and root_key instead
            // of an import job. It has no foreign keys, so nothing ties these rows to
            // staging_file.
            migrationBuilder.CreateTable(
                name: "staging_file_error",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    error_type = table.Column<int>(type: "INTEGER", nullable: false),
                    correlation_id = table.Column<Guid>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    root_key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    depth = table.Column<int>(type: "INTEGER", nullable: false),
                    path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    path_list_json = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    hash = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    size = table.Column<int>(type: "INTEGER", nullable: true),
                    file_type = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Each error gets its own autoincrement id, so repeated errors for the same
                    // key are all kept.
                    table.PrimaryKey("pk_staging_file_error", x => x.id);
                });

            // Has almost the same message columns as spv_message, plus correlation_id and
            // embedded_files_json. It has no reply_count, and seller_hash and buyer_hash carry no
            // foreign keys, so staged rows may name parties not yet in registry_party_variant. The
            // amounts are REAL, stored as 8-byte binary floating point, so a decimal such as 0.1
            // comes back as its nearest double. The maxLength values on document_id and
            // document_currency_code are not enforced by SQLite.
            migrationBuilder.CreateTable(
                name: "staging_message",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    correlation_id = table.Column<Guid>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    doc_hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false),
                    message_type = table.Column<int>(type: "INTEGER", nullable: false),
                    file_format = table.Column<int>(type: "INTEGER", nullable: false),
                    upload_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    download_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    upload_date_time = table.Column<DateTime>(type: "TEXT", nullable: true),
                    upload_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    document_id = table.Column<string>(type: "TEXT", maxLength: 250, nullable: true, collation: "NOCASE"),
                    issue_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    due_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    vat_sheet_selection_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    document_type = table.Column<int>(type: "INTEGER", nullable: true),
                    document_currency_code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    line_count = table.Column<int>(type: "INTEGER", nullable: true),
                    line_total = table.Column<double>(type: "REAL", nullable: true),
                    tax_total = table.Column<double>(type: "REAL", nullable: true),
                    document_total = table.Column<double>(type: "REAL", nullable: true),
                    payable_amount = table.Column<double>(type: "REAL", nullable: true),
                    prepaid_amount = table.Column<double>(type: "REAL", nullable: true),
                    seller_hash = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    buyer_hash = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    embedded_files_json = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    embedded_files_count = table.Column<int>(type: "INTEGER", nullable: true),
                    embedded_upload_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    embedded_uploader_fiscal_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    uploader_key = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    error_summary = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    reply_body = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    target_upload_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE")
                },
                constraints: table =>
                {
                    // The id is the only key; the rule that a doc_hash appears once per
                    // correlation_id comes from the unique index built at the end of Up.
                    table.PrimaryKey("pk_staging_message", x => x.id);
                });

            // Besides its key, the table differs from spv_signature only by correlation_id.
            migrationBuilder.CreateTable(
                name: "staging_signature",
                columns: table => new
                {
                    hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    correlation_id = table.Column<Guid>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    doc_hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    is_valid_envelope = table.Column<bool>(type: "INTEGER", nullable: false),
                    cert_thumb = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets one signature hash appear once per correlation id.
                    // For example, hash h staged under two different correlation ids gives two
                    // rows, while spv_signature would hold h only once.
                    table.PrimaryKey("pk_staging_signature", x => new { x.hash, x.correlation_id });
                });

            // name, fiscal_id and partner_key are all required, but none is unique or indexed, so
            // the database accepts two clients with the same fiscal_id.
            migrationBuilder.CreateTable(
                name: "tracked_client",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    name = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    fiscal_id = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    partner_key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The autoincrement id is the only identity a client has at the database
                    // level.
                    table.PrimaryKey("pk_tracked_client", x => x.id);
                });

            // key is required and name optional. key has no unique constraint or index, so the
            // same key can be blacklisted more than once and each lookup reads the whole table.
            migrationBuilder.CreateTable(
                name: "tracked_client_blacklist",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    name = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The surrogate id is the only uniqueness rule here.
                    table.PrimaryKey("pk_tracked_client_blacklist", x => x.id);
                });

            // key becomes unique at the end of Up, while hash gets only a non-unique index, so
            // many tracked files may share one hash but never one key. size is a 32-bit int, and
            // last_write is optional.
            migrationBuilder.CreateTable(
                name: "tracked_file",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    depth = table.Column<int>(type: "INTEGER", nullable: false),
                    path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    root_key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    key = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    size = table.Column<int>(type: "INTEGER", nullable: false),
                    last_write = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Referenced by import_job_file with a cascade and by staging_file_diff
                    // without one, so deleting a tracked file removes its job links but is refused
                    // while a diff row points at it.
                    table.PrimaryKey("pk_tracked_file", x => x.id);
                });

            // Created after registry_party_variant because its buyer and seller keys point there.
            // embedded_files is the only text column without NOCASE and falls back to SQLite's
            // default BINARY collation, so comparisons on it are case-sensitive. doc_hash is made
            // unique at the end of Up.
            migrationBuilder.CreateTable(
                name: "spv_message",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    doc_hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    created_at = table.Column<DateTime>(type: "TEXT", nullable: false),
                    message_type = table.Column<int>(type: "INTEGER", nullable: false),
                    file_format = table.Column<int>(type: "INTEGER", nullable: false),
                    upload_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    download_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    upload_date_time = table.Column<DateTime>(type: "TEXT", nullable: true),
                    upload_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    document_id = table.Column<string>(type: "TEXT", maxLength: 250, nullable: true, collation: "NOCASE"),
                    issue_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    due_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    vat_sheet_selection_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    document_type = table.Column<int>(type: "INTEGER", nullable: true),
                    document_currency_code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true, collation: "NOCASE"),
                    seller_hash = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    buyer_hash = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    line_count = table.Column<int>(type: "INTEGER", nullable: true),
                    line_total = table.Column<double>(type: "REAL", nullable: true),
                    tax_total = table.Column<double>(type: "REAL", nullable: true),
                    document_total = table.Column<double>(type: "REAL", nullable: true),
                    payable_amount = table.Column<double>(type: "REAL", nullable: true),
                    prepaid_amount = table.Column<double>(type: "REAL", nullable: true),
                    embedded_files_count = table.Column<int>(type: "INTEGER", nullable: true),
                    reply_count = table.Column<int>(type: "INTEGER", nullable: true),
                    embedded_upload_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    embedded_uploader_fiscal_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    uploader_key = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    error_summary = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    reply_body = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    target_upload_id = table.Column<string>(type: "TEXT", nullable: true, collation: "NOCASE"),
                    embedded_files = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The autoincrement id is what import_job_message.message_id and, without a
                    // foreign key, the schema_path tables refer to.
                    table.PrimaryKey("pk_spv_message", x => x.id);
                    // buyer_hash is nullable, and a NULL satisfies the foreign key, so a message
                    // need not name a buyer. When it does, deleting that variant cascades to this
                    // message.
                    table.ForeignKey(
                        name: "fk_spv_message_registry_party_variant_buyer_hash",
                        column: x => x.buyer_hash,
                        principalTable: "registry_party_variant",
                        principalColumn: "hash",
                        onDelete: ReferentialAction.Cascade);
                    // Both party keys cascade independently. If one variant is the seller on
                    // message A and the buyer on message B, deleting it removes both messages.
                    table.ForeignKey(
                        name: "fk_spv_message_registry_party_variant_seller_hash",
                        column: x => x.seller_hash,
                        principalTable: "registry_party_variant",
                        principalColumn: "hash",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links import_job to tracked_file and is created after both, because its two foreign
            // keys need their principal tables to exist.
            migrationBuilder.CreateTable(
                name: "import_job_file",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    file_hash = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    tracked_file_id = table.Column<long>(type: "INTEGER", nullable: false),
                    import_job_id = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // With its own autoincrement id and no unique pair, the same job and tracked
                    // file can be linked more than once; file_hash is stored alongside and is not
                    // checked against tracked_file.hash.
                    table.PrimaryKey("pk_import_job_file", x => x.id);
                    // Deleting an import_job deletes all its file links.
                    table.ForeignKey(
                        name: "fk_import_job_file_import_job_import_job_id",
                        column: x => x.import_job_id,
                        principalTable: "import_job",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a tracked_file deletes its links in every job, while the jobs
                    // themselves stay.
                    table.ForeignKey(
                        name: "fk_import_job_file_tracked_file_tracked_file_id",
                        column: x => x.tracked_file_id,
                        principalTable: "tracked_file",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // staging_file_id and master_file_id are both nullable, so a diff row may point at a
            // staged file, a tracked file, both or neither. status is a plain integer code.
            migrationBuilder.CreateTable(
                name: "staging_file_diff",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    correlation_id = table.Column<Guid>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    depth = table.Column<int>(type: "INTEGER", nullable: false),
                    status = table.Column<int>(type: "INTEGER", nullable: false),
                    staging_file_id = table.Column<long>(type: "INTEGER", nullable: true),
                    master_file_id = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Each diff row has its own id; nothing stops two rows from pairing the same
                    // two files.
                    table.PrimaryKey("pk_staging_file_diff", x => x.id);
                    // No onDelete is given, so the key takes the builder's default of no action.
                    // Unlike the cascading keys elsewhere, removing a staging_file does not remove
                    // diff rows, and with foreign key checks on, SQLite rejects the delete while
                    // such rows exist.
                    table.ForeignKey(
                        name: "fk_staging_file_diff_staging_file_staging_file_id",
                        column: x => x.staging_file_id,
                        principalTable: "staging_file",
                        principalColumn: "id");
                    // The same no-action rule holds for master_file_id: diff rows must be deleted
                    // or cleared before the tracked_file they reference.
                    table.ForeignKey(
                        name: "fk_staging_file_diff_tracked_file_master_file_id",
                        column: x => x.master_file_id,
                        principalTable: "tracked_file",
                        principalColumn: "id");
                });

            // Links import_job to spv_message and is created last, since it needs both principal
            // tables.
            migrationBuilder.CreateTable(
                name: "import_job_message",
                columns: table => new
                {
                    id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    import_job_id = table.Column<long>(type: "INTEGER", nullable: false),
                    message_id = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The surrogate id means a job and a message can be linked more than once; no
                    // unique index covers the pair.
                    table.PrimaryKey("pk_import_job_message", x => x.id);
                    // Deleting a job removes its message links but not the messages.
                    table.ForeignKey(
                        name: "fk_import_job_message_import_job_import_job_id",
                        column: x => x.import_job_id,
                        principalTable: "import_job",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a message, directly or through the party cascade, removes its job
                    // links.
                    table.ForeignKey(
                        name: "fk_import_job_message_spv_message_message_id",
                        column: x => x.message_id,
                        principalTable: "spv_message",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Non-unique, so a seed_key may be recorded repeatedly. With seed_key first, lookups
            // by key alone and ordering by applied_at_utc within a key can both use this index.
            migrationBuilder.CreateIndex(
                name: "ix___seed_history_seed_key_applied_at_utc",
                table: "__SeedHistory",
                columns: new[] { "seed_key", "applied_at_utc" });

            // Non-unique; because import_job_id is the leading column, it also serves the foreign
            // key lookups that cascade deletes from import_job need.
            migrationBuilder.CreateIndex(
                name: "ix_import_job_file_import_job_id_file_hash",
                table: "import_job_file",
                columns: new[] { "import_job_id", "file_hash" });

            // Lets deletes of a tracked_file find the link rows to cascade without scanning the
            // whole table.
            migrationBuilder.CreateIndex(
                name: "ix_import_job_file_tracked_file_id",
                table: "import_job_file",
                column: "tracked_file_id");

            // Supports the cascade from import_job and listing a job's messages.
            migrationBuilder.CreateIndex(
                name: "ix_import_job_message_import_job_id",
                table: "import_job_message",
                column: "import_job_id");

            // Supports the cascade from spv_message and finding the jobs that included a message.
            migrationBuilder.CreateIndex(
                name: "ix_import_job_message_message_id",
                table: "import_job_message",
                column: "message_id");

            migrationBuilder.CreateIndex(
                name: "ix_known_certificate_thumbprint",
                table: "known_certificate",
                column: "thumbprint");

            migrationBuilder.CreateIndex(
                name: "ix_registry_discovered_cert_thumbprint",
                table: "registry_discovered_cert",
                column: "thumbprint");

            migrationBuilder.CreateIndex(
                name: "ix_registry_file_content_hash",
                table: "registry_file_content",
                column: "hash");

            migrationBuilder.CreateIndex(
                name: "ix_registry_party_variant_hash",
                table: "registry_party_variant",
                column: "hash");

            // Non-unique, so several variants may share one key; with NOCASE, key lookups match
            // regardless of case.
            migrationBuilder.CreateIndex(
                name: "ix_registry_party_variant_key",
                table: "registry_party_variant",
                column: "key");

            // Non-unique index on the integer key_type, for filtering variants by type.
            migrationBuilder.CreateIndex(
                name: "ix_registry_party_variant_key_type",
                table: "registry_party_variant",
                column: "key_type");

            // Backs the buyer_hash foreign key, so the cascade from registry_party_variant finds
            // matching messages without a full scan.
            migrationBuilder.CreateIndex(
                name: "ix_spv_message_buyer_hash",
                table: "spv_message",
                column: "buyer_hash");

            // Unique, so each doc_hash appears in at most one spv_message. Under NOCASE, a second
            // message whose doc_hash differs only in letter case is rejected as well.
            migrationBuilder.CreateIndex(
                name: "ix_spv_message_doc_hash",
                table: "spv_message",
                column: "doc_hash",
                unique: true);

            // Non-unique index for filtering messages by their integer message_type.
            migrationBuilder.CreateIndex(
                name: "ix_spv_message_message_type",
                table: "spv_message",
                column: "message_type");

            // Backs the seller_hash foreign key in the same way as the buyer_hash index.
            migrationBuilder.CreateIndex(
                name: "ix_spv_message_seller_hash",
                table: "spv_message",
                column: "seller_hash");

            // Non-unique, so several messages may carry the same upload_id; null upload_ids are
            // allowed any number of times.
            migrationBuilder.CreateIndex(
                name: "ix_spv_message_upload_id",
                table: "spv_message",
                column: "upload_id");

            // Composite on cert_thumb then is_valid_envelope, so it serves lookups by certificate
            // alone and by certificate plus the 0 or 1 validity flag.
            migrationBuilder.CreateIndex(
                name: "ix_spv_signature_cert_thumb_is_valid_envelope",
                table: "spv_signature",
                columns: new[] { "cert_thumb", "is_valid_envelope" });

            // Composite on doc_hash then cert_thumb, for finding a document's signatures and
            // checking one certificate against one document.
            migrationBuilder.CreateIndex(
                name: "ix_spv_signature_doc_hash_cert_thumb",
                table: "spv_signature",
                columns: new[] { "doc_hash", "cert_thumb" });

            migrationBuilder.CreateIndex(
                name: "ix_spv_signature_hash",
                table: "spv_signature",
                column: "hash");

            // Supports the no-action check SQLite runs when a tracked_file is deleted, and finding
            // diffs for a master file.
            migrationBuilder.CreateIndex(
                name: "ix_staging_file_diff_master_file_id",
                table: "staging_file_diff",
                column: "master_file_id");

            // Likewise supports the check when a staging_file is deleted, and lookups by staged
            // file.
            migrationBuilder.CreateIndex(
                name: "ix_staging_file_diff_staging_file_id",
                table: "staging_file_diff",
                column: "staging_file_id");

            // Unique on the pair, so within one correlation id a doc_hash can be staged only once,
            // while different correlation ids may stage the same doc_hash. With correlation_id
            // first, the index also serves lookups by correlation id alone.
            migrationBuilder.CreateIndex(
                name: "ix_staging_message_correlation_id_doc_hash",
                table: "staging_message",
                columns: new[] { "correlation_id", "doc_hash" },
                unique: true);

            // Non-unique, because several tracked files may share a hash.
            migrationBuilder.CreateIndex(
                name: "ix_tracked_file_hash",
                table: "tracked_file",
                column: "hash");

            // Unique and case-insensitive: inserting a tracked_file whose key differs from an
            // existing one only in letter case fails.
            migrationBuilder.CreateIndex(
                name: "ix_tracked_file_key",
                table: "tracked_file",
                column: "key",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops every table Up created, together with its rows. In SQLite, indexes go
            // with their tables, so none is dropped separately. Tables that nothing references are
            // dropped first.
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

            // Dropped before import_job and tracked_file, the two tables its foreign keys point
            // to.
            migrationBuilder.DropTable(
                name: "import_job_file");

            migrationBuilder.DropTable(
                name: "import_job_file_error");

            // Dropped before spv_message and import_job, which it references.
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

            // Dropped before staging_file and tracked_file, its two principal tables.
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

            // Safe to drop only now that import_job_file and import_job_message are gone.
            migrationBuilder.DropTable(
                name: "import_job");

            // Dropped after import_job_message and before registry_party_variant, which its party
            // keys reference.
            migrationBuilder.DropTable(
                name: "spv_message");

            // staging_file_diff is already gone, so nothing references this table any more.
            migrationBuilder.DropTable(
                name: "staging_file");

            // Dropped after import_job_file and staging_file_diff, the two tables that pointed
            // here.
            migrationBuilder.DropTable(
                name: "tracked_file");

            // Last, because spv_message, the only table referencing it, has already been dropped.
            migrationBuilder.DropTable(
                name: "registry_party_variant");
        }
    }
}
