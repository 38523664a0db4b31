/*
 * Describes, through EF Core's fluent model-building API, the SQLite schema that
 * InspectorDbContext maps to. It covers every entity with its snake_case column names, TEXT,
 * INTEGER, REAL and BLOB types and NOCASE collations, plus keys, indexes, two table-per-hierarchy
 * message tables, and relationships with their delete behaviour. EF Core's migration tooling reads
 * BuildModel as the last recorded state of the model. When a new migration is added, the
 * differences between this model and the context's current model become that migration's
 * operations, and this snapshot is rewritten. Entities are named by strings rather than CLR types,
 * and editing anything here by hand changes what the next migration will add or drop.
 */
#pragma warning disable 1591

namespace Seldalia.InspectorApi.Migrations;

using System;
using System.Text.Json;
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorApi.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <summary>
/// The DbContext attribute ties this snapshot to InspectorDbContext. The migration tools find a
/// context's snapshot through this attribute, so it must name the same context type that the
/// migrations in this folder target.
/// </summary>
[DbContext(typeof(InspectorDbContext))]
class InspectorDbContextModelSnapshot : ModelSnapshot
{
    /// <summary>
    /// EF Core builds the snapshot's model from this method and compares it with the context's
    /// current model. Any difference means the context has changes that no migration covers yet.
    /// </summary>
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        // ProductVersion records which EF Core version wrote this snapshot. It is model metadata
        // only and produces no table or column.
        modelBuilder
            .HasAnnotation("ProductVersion", "9.0.0");

        // Key/value settings table. The key has no value generation, so callers must supply it.
        // Because of NOCASE, "Theme" and "theme" are the same primary key, and inserting both
        // fails with a constraint violation.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbAppSetting", b =>
            {
                // Key is the primary key declared below, so it is NOT NULL even without
                // IsRequired.
                b.Property<string>("Key")
                    .HasColumnType("TEXT")
                    .HasColumnName("key")
                    .UseCollation("NOCASE");

                // Value is nullable (string? and no IsRequired), so a setting can exist without a
                // value. NOCASE here only matters when SQL compares or sorts by value.
                b.Property<string?>("Value")
                    .HasColumnType("TEXT")
                    .HasColumnName("value")
                    .UseCollation("NOCASE");

                b.HasKey("Key")
                    .HasName("pk_app_setting");

                // Passing a null schema keeps the table in SQLite's default schema. The cast only
                // selects the ToTable overload that takes a schema argument.
                b.ToTable("app_setting", (string?)null);
            });

        // Country catalog keyed by IsoCode. HasMaxLength(3) is model metadata: SQLite does not
        // enforce a length on TEXT columns, so the database itself accepts a longer string.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbCountry", b =>
            {
                b.Property<string>("IsoCode")
                    .HasMaxLength(3)
                    .HasColumnType("TEXT")
                    .HasColumnName("iso_code")
                    .UseCollation("NOCASE");

                // Group and both Romanian names are required, so a row missing any of them is
                // rejected as a NOT NULL violation. "group" and "order" are SQL keywords, which
                // works because EF quotes identifiers in the SQL it emits.
                b.Property<string>("Group")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("group")
                    .UseCollation("NOCASE");

                // Order is a non-nullable INTEGER. A C# int defaults to 0, so rows that never set
                // it all share order 0 and their relative order is then undefined.
                b.Property<int>("Order")
                    .HasColumnType("INTEGER")
                    .HasColumnName("order");

                b.Property<string>("RomanianLong")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("romanian_long")
                    .UseCollation("NOCASE");

                b.Property<string>("RomanianShort")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("romanian_short")
                    .UseCollation("NOCASE");

                b.HasKey("IsoCode")
                    .HasName("pk_catalog_country");

                b.ToTable("catalog_country", (string?)null);
            });

        // One row per import run, holding counters and timing. Id is an INTEGER primary key with
        // ValueGeneratedOnAdd, so SQLite assigns it on insert and EF reads it back. That new Id is
        // the value import_job_file and import_job_message rows point at.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJob", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                // DiscoveredFiles and TotalErrors are non-nullable ints, so they store 0 when left
                // unset rather than NULL.
                b.Property<int>("DiscoveredFiles")
                    .HasColumnType("INTEGER")
                    .HasColumnName("discovered_files");

                // DurationMs is a long. An int would top out at 2,147,483,647 ms, about 24.8 days,
                // while a long holds far longer runs.
                b.Property<long>("DurationMs")
                    .HasColumnType("INTEGER")
                    .HasColumnName("duration_ms");

                // SavedAt is required and StartedAt is nullable. The SQLite provider stores both
                // DateTime values as TEXT strings, not as numbers.
                b.Property<DateTime>("SavedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("saved_at");

                b.Property<DateTime?>("StartedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("started_at");

                // StatsJson has no IsRequired, so it may be NULL. The database treats its content
                // as plain text and does not parse or check it.
                b.Property<string>("StatsJson")
                    .HasColumnType("TEXT")
                    .HasColumnName("stats_json")
                    .UseCollation("NOCASE");

                b.Property<int>("TotalErrors")
                    .HasColumnType("INTEGER")
                    .HasColumnName("total_errors");

                b.HasKey("Id")
                    .HasName("pk_import_job");

                b.ToTable("import_job", (string?)null);
            });

        // Links an import job to a tracked file, together with the file hash recorded for that
        // job. The two foreign keys are configured further down, where both are required and
        // cascade on delete.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobFile", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                // IsRequired makes file_hash NOT NULL in the table, whatever the nullability of
                // the declared CLR type.
                b.Property<string?>("FileHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("file_hash")
                    .UseCollation("NOCASE");

                b.Property<long>("ImportJobId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("import_job_id");

                b.Property<long>("TrackedFileId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("tracked_file_id");

                b.HasKey("Id")
                    .HasName("pk_import_job_file");

                // TrackedFileId gets its own index for its foreign key. ImportJobId has none of
                // its own because the composite index below starts with it, which also serves
                // lookups by job alone.
                b.HasIndex("TrackedFileId")
                    .HasDatabaseName("ix_import_job_file_tracked_file_id");

                // Composite, non-unique index. A query filtering by a job and a hash can seek on
                // both columns. The same hash may still appear more than once in one job.
                b.HasIndex("ImportJobId", "FileHash")
                    .HasDatabaseName("ix_import_job_file_import_job_id_file_hash");

                b.ToTable("import_job_file", (string?)null);
            });

        // Records files that failed during an import, with the key, path and depth of each
        // failure. ImportJobId is a plain column here: no relationship is configured for it, so
        // the database neither checks it against import_job nor cascades a job's deletion to these
        // rows.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobFileError", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<int>("Depth")
                    .HasColumnType("INTEGER")
                    .HasColumnName("depth");

                // ErrorType is a required integer whose meanings are defined by the entity type.
                // FileType and Size are nullable ints, so an error row can lack them.
                b.Property<int>("ErrorType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("error_type");

                b.Property<int?>("FileType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("file_type");

                // Hash has no IsRequired and is therefore nullable, unlike Key, Path and
                // PathListJson, which are NOT NULL.
                b.Property<string>("Hash")
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                b.Property<long>("ImportJobId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("import_job_id");

                b.Property<string>("Key")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("key")
                    .UseCollation("NOCASE");

                b.Property<string>("Path")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("path")
                    .UseCollation("NOCASE");

                // PathListJson is required text. The database stores it as-is and never parses or
                // validates it.
                b.Property<string>("PathListJson")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("path_list_json")
                    .UseCollation("NOCASE");

                b.Property<int?>("Size")
                    .HasColumnType("INTEGER")
                    .HasColumnName("size");

                b.HasKey("Id")
                    .HasName("pk_import_job_file_error");

                b.ToTable("import_job_file_error", (string?)null);
            });

        // Join rows between import jobs and stored messages, one job and one message per row. Both
        // foreign keys cascade, as configured further down. Nothing makes the pair unique, so the
        // same job/message pair can be stored twice.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobMessage", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<long>("ImportJobId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("import_job_id");

                b.Property<long>("MessageId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("message_id");

                b.HasKey("Id")
                    .HasName("pk_import_job_message");

                // Separate single-column indexes let the link be found from either side: all
                // messages of one job, or all jobs that included one message.
                b.HasIndex("ImportJobId")
                    .HasDatabaseName("ix_import_job_message_import_job_id");

                b.HasIndex("MessageId")
                    .HasDatabaseName("ix_import_job_message_message_id");

                b.ToTable("import_job_message", (string?)null);
            });

        // Certificates keyed by thumbprint, storing the encoded certificate and fields read from
        // it. With NOCASE on the key, two thumbprints differing only in letter case are the same
        // row.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbKnownCertificate", b =>
            {
                b.Property<string>("Thumbprint")
                    .HasColumnType("TEXT")
                    .HasColumnName("thumbprint")
                    .UseCollation("NOCASE");

                // CertBase64 and SerialNumber are required. Issuer and subject names and
                // organizations are nullable, so a certificate lacking those fields can still be
                // stored.
                b.Property<string>("CertBase64")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("cert_base64")
                    .UseCollation("NOCASE");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                b.Property<string?>("IssuerName")
                    .HasColumnType("TEXT")
                    .HasColumnName("issuer_name")
                    .UseCollation("NOCASE");

                b.Property<string?>("IssuerOrg")
                    .HasColumnType("TEXT")
                    .HasColumnName("issuer_org")
                    .UseCollation("NOCASE");

                b.Property<string>("SerialNumber")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("serial_number")
                    .UseCollation("NOCASE");

                // Source is a non-nullable integer that is 0 when unset. Its values are defined by
                // the entity type.
                b.Property<int>("Source")
                    .HasColumnType("INTEGER")
                    .HasColumnName("source");

                b.Property<string?>("SubjectName")
                    .HasColumnType("TEXT")
                    .HasColumnName("subject_name")
                    .UseCollation("NOCASE");

                b.Property<string?>("SubjectOrg")
                    .HasColumnType("TEXT")
                    .HasColumnName("subject_org")
                    .UseCollation("NOCASE");

                // ValidFrom and ValidTo are required DateTime values stored as TEXT, so date
                // comparisons written in SQL compare the stored text.
                b.Property<DateTime>("ValidFrom")
                    .HasColumnType("TEXT")
                    .HasColumnName("valid_from");

                b.Property<DateTime>("ValidTo")
                    .HasColumnType("TEXT")
                    .HasColumnName("valid_to");

                b.HasKey("Thumbprint")
                    .HasName("pk_known_certificate");

                // A named index on Thumbprint is declared in addition to the primary key on the
                // same column, so migrations create both.
                b.HasIndex("Thumbprint")
                    .HasDatabaseName("ix_known_certificate_thumbprint");

                b.ToTable("known_certificate", (string?)null);
            });

        // Catalog of measurement units keyed by a code of at most 10 characters, a limit SQLite
        // does not enforce. It holds English and Romanian abbreviations plus separate "Ours" and
        // "Theirs" names in both languages, all nullable.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbMeasurement", b =>
            {
                b.Property<string>("Code")
                    .HasMaxLength(10)
                    .HasColumnType("TEXT")
                    .HasColumnName("code")
                    .UseCollation("NOCASE");

                b.Property<string>("AbbreviationEn")
                    .HasColumnType("TEXT")
                    .HasColumnName("abbreviation_en")
                    .UseCollation("NOCASE");

                b.Property<string>("AbbreviationRo")
                    .HasColumnType("TEXT")
                    .HasColumnName("abbreviation_ro")
                    .UseCollation("NOCASE");

                b.Property<string>("NameOursEn")
                    .HasColumnType("TEXT")
                    .HasColumnName("name_ours_en")
                    .UseCollation("NOCASE");

                b.Property<string>("NameOursRo")
                    .HasColumnType("TEXT")
                    .HasColumnName("name_ours_ro")
                    .UseCollation("NOCASE");

                b.Property<string>("NameTheirsEn")
                    .HasColumnType("TEXT")
                    .HasColumnName("name_theirs_en")
                    .UseCollation("NOCASE");

                b.Property<string>("NameTheirsRo")
                    .HasColumnType("TEXT")
                    .HasColumnName("name_theirs_ro")
                    .UseCollation("NOCASE");

                // Order is a non-nullable integer, as in the country catalog, and is 0 when unset.
                b.Property<int>("Order")
                    .HasColumnType("INTEGER")
                    .HasColumnName("order");

                b.HasKey("Code")
                    .HasName("pk_catalog_measurement");

                b.ToTable("catalog_measurement", (string?)null);
            });

        // Holds the same certificate fields as known_certificate, minus CreatedAt and Source, in
        // its own table. No relationship connects the two tables, so one thumbprint can exist in
        // both.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryDiscoveredCert", b =>
            {
                b.Property<string>("Thumbprint")
                    .HasColumnType("TEXT")
                    .HasColumnName("thumbprint")
                    .UseCollation("NOCASE");

                b.Property<string>("CertBase64")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("cert_base64")
                    .UseCollation("NOCASE");

                b.Property<string?>("IssuerName")
                    .HasColumnType("TEXT")
                    .HasColumnName("issuer_name")
                    .UseCollation("NOCASE");

                b.Property<string?>("IssuerOrg")
                    .HasColumnType("TEXT")
                    .HasColumnName("issuer_org")
                    .UseCollation("NOCASE");

                b.Property<string>("SerialNumber")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("serial_number")
                    .UseCollation("NOCASE");

                b.Property<string?>("SubjectName")
                    .HasColumnType("TEXT")
                    .HasColumnName("subject_name")
                    .UseCollation("NOCASE");

                b.Property<string?>("SubjectOrg")
                    .HasColumnType("TEXT")
                    .HasColumnName("subject_org")
                    .UseCollation("NOCASE");

                b.Property<DateTime>("ValidFrom")
                    .HasColumnType("TEXT")
                    .HasColumnName("valid_from");

                b.Property<DateTime>("ValidTo")
                    .HasColumnType("TEXT")
                    .HasColumnName("valid_to");

                b.HasKey("Thumbprint")
                    .HasName("pk_registry_discovered_cert");

                b.HasIndex("Thumbprint")
                    .HasDatabaseName("ix_registry_discovered_cert_thumbprint");

                b.ToTable("registry_discovered_cert", (string?)null);
            });

        // File bodies keyed by hash, one row per distinct hash value. Content is a required BLOB.
        // RawLength, StoreLength and StorageFormat are non-nullable integers stored next to it,
        // and the reference file name and time are nullable.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryFileContent", b =>
            {
                b.Property<string>("Hash")
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                b.Property<byte[]>("Content")
                    .IsRequired()
                    .HasColumnType("BLOB")
                    .HasColumnName("content");

                b.Property<long>("RawLength")
                    .HasColumnType("INTEGER")
                    .HasColumnName("raw_length");

                b.Property<string?>("ReferenceFileName")
                    .HasColumnType("TEXT")
                    .HasColumnName("reference_file_name")
                    .UseCollation("NOCASE");

                b.Property<DateTime?>("ReferenceLastModified")
                    .HasColumnType("TEXT")
                    .HasColumnName("reference_last_modified");

                b.Property<int>("StorageFormat")
                    .HasColumnType("INTEGER")
                    .HasColumnName("storage_format");

                b.Property<long>("StoreLength")
                    .HasColumnType("INTEGER")
                    .HasColumnName("store_length");

                b.HasKey("Hash")
                    .HasName("pk_registry_file_content");

                b.HasIndex("Hash")
                    .HasDatabaseName("ix_registry_file_content_hash");

                b.ToTable("registry_file_content", (string?)null);
            });

        // Party records keyed by hash. Invoices refer to them as buyer and seller through
        // relationships configured further down, and deleting a row here cascades to those
        // invoices.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", b =>
            {
                b.Property<string>("Hash")
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                // CountryCode, FiscalId, Key and LegalName are required. LegalForm, MiscCompanyId
                // and TradeRegistryId may be NULL.
                b.Property<string>("CountryCode")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("country_code")
                    .UseCollation("NOCASE");

                b.Property<string>("FiscalId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("fiscal_id")
                    .UseCollation("NOCASE");

                b.Property<string>("Key")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("key")
                    .UseCollation("NOCASE");

                // KeyType is a non-nullable integer with its own index below.
                b.Property<int>("KeyType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("key_type");

                b.Property<string?>("LegalForm")
                    .HasColumnType("TEXT")
                    .HasColumnName("legal_form")
                    .UseCollation("NOCASE");

                b.Property<string>("LegalName")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("legal_name")
                    .UseCollation("NOCASE");

                b.Property<string?>("MiscCompanyId")
                    .HasColumnType("TEXT")
                    .HasColumnName("misc_company_id")
                    .UseCollation("NOCASE");

                b.Property<string?>("TradeRegistryId")
                    .HasColumnType("TEXT")
                    .HasColumnName("trade_registry_id")
                    .UseCollation("NOCASE");

                b.HasKey("Hash")
                    .HasName("pk_registry_party_variant");

                b.HasIndex("Hash")
                    .HasDatabaseName("ix_registry_party_variant_hash");

                // Key and KeyType are indexed separately rather than together. A query filtering
                // on both columns seeks with one of these indexes and checks the other column row
                // by row.
                b.HasIndex("Key")
                    .HasDatabaseName("ix_registry_party_variant_key");

                b.HasIndex("KeyType")
                    .HasDatabaseName("ix_registry_party_variant_key_type");

                b.ToTable("registry_party_variant", (string?)null);
            });

        // Per-message, per-path minimum and maximum counts. The composite key (MessageId, Path)
        // allows one row per pair, and NOCASE on Path makes paths that differ only in letter case
        // the same row. MessageId has no foreign key, so these rows stay when a message is
        // removed.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSchemaPathStats", b =>
            {
                b.Property<long>("MessageId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("message_id");

                b.Property<string>("Path")
                    .HasColumnType("TEXT")
                    .HasColumnName("path")
                    .UseCollation("NOCASE");

                b.Property<int>("MaxCount")
                    .HasColumnType("INTEGER")
                    .HasColumnName("max_count");

                b.Property<int>("MinCount")
                    .HasColumnType("INTEGER")
                    .HasColumnName("min_count");

                // Key column order matters. The key's index seeks by MessageId alone or by
                // MessageId plus Path, but not by Path alone.
                b.HasKey("MessageId", "Path")
                    .HasName("pk_schema_path_stats");

                b.ToTable("schema_path_stats", (string?)null);
            });

        // Values seen at a path of a message, one row each with a generated Id. No key or index
        // covers MessageId and Path, so duplicates are allowed and lookups by those columns read
        // the whole table.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSchemaPathValues", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<long>("MessageId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("message_id");

                b.Property<string>("Path")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("path")
                    .UseCollation("NOCASE");

                // Value is nullable, so a row can record a path without a value.
                b.Property<string>("Value")
                    .HasColumnType("TEXT")
                    .HasColumnName("value")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk_schema_path_values");

                b.ToTable("schema_path_values", (string?)null);
            });

        // Base of a table-per-hierarchy family. Invoices, replies and notices, declared further
        // down, all live in spv_message and are told apart by MessageType, whose values 1, 2 and 3
        // are set by those subtypes. A row's Id is what import_job_message references.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvMessage", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                // DocHash is required and, through the unique index below, identifies one row
                // across all message types.
                b.Property<string>("DocHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("doc_hash")
                    .UseCollation("NOCASE");

                b.Property<string?>("DownloadId")
                    .HasColumnType("TEXT")
                    .HasColumnName("download_id")
                    .UseCollation("NOCASE");

                b.Property<int>("FileFormat")
                    .HasColumnType("INTEGER")
                    .HasColumnName("file_format");

                b.Property<int>("MessageType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("message_type");

                // UploadDate holds only a date and UploadDateTime a full date-time. Both are
                // nullable and both are stored as TEXT.
                b.Property<DateOnly?>("UploadDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("upload_date");

                b.Property<DateTime?>("UploadDateTime")
                    .HasColumnType("TEXT")
                    .HasColumnName("upload_date_time");

                // UploadId is nullable and indexed but not unique, so several messages can share
                // one upload id.
                b.Property<string>("UploadId")
                    .HasColumnType("TEXT")
                    .HasColumnName("upload_id")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk_spv_message");

                // Unique on DocHash with NOCASE. A second message whose hash matches an existing
                // one, ignoring letter case, is rejected by the database whatever its message
                // type.
                b.HasIndex("DocHash")
                    .IsUnique()
                    .HasDatabaseName("ix_spv_message_doc_hash");

                b.HasIndex("MessageType")
                    .HasDatabaseName("ix_spv_message_message_type");

                b.HasIndex("UploadId")
                    .HasDatabaseName("ix_spv_message_upload_id");

                // Every subtype maps again to this same table name below. That is what puts the
                // whole hierarchy into one table.
                b.ToTable("spv_message");

                // The discriminator is the MessageType property itself. EF writes the subtype's
                // value into message_type on insert and reads it back to decide which CLR type to
                // create for a row.
                b.HasDiscriminator<int>("MessageType");

                // With table-per-hierarchy, columns that belong to only one subtype are NULL on
                // rows of the other types, even where that subtype marks them required.
                b.UseTphMappingStrategy();
            });

        // Signatures keyed by their own hash. Each refers to the signed message by DocHash and to
        // a certificate by CertThumb, but neither is a declared foreign key, so the database does
        // not check that either exists.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvSignature", b =>
            {
                b.Property<string>("Hash")
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                b.Property<string>("CertThumb")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("cert_thumb")
                    .UseCollation("NOCASE");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                b.Property<string>("DocHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("doc_hash")
                    .UseCollation("NOCASE");

                // IsValidEnvelope is a bool stored as an INTEGER holding 0 or 1.
                b.Property<bool>("IsValidEnvelope")
                    .HasColumnType("INTEGER")
                    .HasColumnName("is_valid_envelope");

                b.HasKey("Hash")
                    .HasName("pk_spv_signature");

                b.HasIndex("Hash")
                    .HasDatabaseName("ix_spv_signature_hash");

                // Composite index for queries by certificate, optionally narrowed by envelope
                // validity. For example, a query for all valid signatures made with one
                // certificate seeks on both columns.
                b.HasIndex("CertThumb", "IsValidEnvelope")
                    .HasDatabaseName("ix_spv_signature_cert_thumb_is_valid_envelope");

                // This composite index leads with DocHash. It serves lookups of all signatures on
                // one document, and of one certificate's signature on one document.
                b.HasIndex("DocHash", "CertThumb")
                    .HasDatabaseName("ix_spv_signature_doc_hash_cert_thumb");

                b.ToTable("spv_signature", (string?)null);
            });

        // Files found during a staging pass, grouped by CorrelationId. Apart from the generated
        // Id, nothing is indexed, so lookups by CorrelationId, Key or Hash read the whole table.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFile", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                // CorrelationId is a Guid stored as TEXT with NOCASE, so SQL comparisons match a
                // Guid regardless of the letter case it was written in.
                b.Property<Guid>("CorrelationId")
                    .HasColumnType("TEXT")
                    .HasColumnName("correlation_id")
                    .UseCollation("NOCASE");

                b.Property<int>("Depth")
                    .HasColumnType("INTEGER")
                    .HasColumnName("depth");

                b.Property<string?>("DownloadId")
                    .HasColumnType("TEXT")
                    .HasColumnName("download_id")
                    .UseCollation("NOCASE");

                b.Property<int>("FileType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("file_type");

                b.Property<string>("Hash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                b.Property<string>("Key")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("key")
                    .UseCollation("NOCASE");

                // LastWriteDate and LastWriteTime are both nullable. The first keeps only the
                // date, the second the full date-time.
                b.Property<DateOnly?>("LastWriteDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("last_write_date");

                b.Property<DateTime?>("LastWriteTime")
                    .HasColumnType("TEXT")
                    .HasColumnName("last_write_time");

                b.Property<string>("Path")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("path")
                    .UseCollation("NOCASE");

                b.Property<string>("RootKey")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("root_key")
                    .UseCollation("NOCASE");

                // Size is a non-nullable int column, so it holds values up to 2,147,483,647.
                b.Property<int>("Size")
                    .HasColumnType("INTEGER")
                    .HasColumnName("size");

                b.Property<string?>("UploadId")
                    .HasColumnType("TEXT")
                    .HasColumnName("upload_id")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk_staging_file");

                b.ToTable("staging_file", (string?)null);
            });

        // Pairs a staging file with a tracked master file under one CorrelationId and records an
        // integer Status. Both sides are nullable, so a row can name only the staging file or only
        // the master file.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFileDiff", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<Guid>("CorrelationId")
                    .HasColumnType("TEXT")
                    .HasColumnName("correlation_id")
                    .UseCollation("NOCASE");

                b.Property<int>("Depth")
                    .HasColumnType("INTEGER")
                    .HasColumnName("depth");

                // MasterFileId and StagingFileId are nullable foreign keys. Their relationships
                // are declared further down without a delete behaviour.
                b.Property<long?>("MasterFileId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("master_file_id");

                b.Property<long?>("StagingFileId")
                    .HasColumnType("INTEGER")
                    .HasColumnName("staging_file_id");

                b.Property<int>("Status")
                    .HasColumnType("INTEGER")
                    .HasColumnName("status");

                b.HasKey("Id")
                    .HasName("pk_staging_file_diff");

                b.HasIndex("MasterFileId")
                    .HasDatabaseName("ix_staging_file_diff_master_file_id");

                b.HasIndex("StagingFileId")
                    .HasDatabaseName("ix_staging_file_diff_staging_file_id");

                b.ToTable("staging_file_diff", (string?)null);
            });

        // Same shape as import_job_file_error, with CorrelationId and RootKey in place of
        // ImportJobId. No indexes or relationships are configured for it.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFileError", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<Guid>("CorrelationId")
                    .HasColumnType("TEXT")
                    .HasColumnName("correlation_id")
                    .UseCollation("NOCASE");

                b.Property<int>("Depth")
                    .HasColumnType("INTEGER")
                    .HasColumnName("depth");

                b.Property<int>("ErrorType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("error_type");

                b.Property<int?>("FileType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("file_type");

                b.Property<string>("Hash")
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                b.Property<string>("Key")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("key")
                    .UseCollation("NOCASE");

                b.Property<string>("Path")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("path")
                    .UseCollation("NOCASE");

                b.Property<string>("PathListJson")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("path_list_json")
                    .UseCollation("NOCASE");

                b.Property<string>("RootKey")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("root_key")
                    .UseCollation("NOCASE");

                b.Property<int?>("Size")
                    .HasColumnType("INTEGER")
                    .HasColumnName("size");

                b.HasKey("Id")
                    .HasName("pk_staging_file_error");

                b.ToTable("staging_file_error", (string?)null);
            });

        // Staging copy of the message hierarchy. It has the same base columns as spv_message plus
        // CorrelationId, and is mapped table-per-hierarchy to staging_message with MessageType as
        // the discriminator.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingMessage", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<Guid>("CorrelationId")
                    .HasColumnType("TEXT")
                    .HasColumnName("correlation_id")
                    .UseCollation("NOCASE");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                b.Property<string>("DocHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("doc_hash")
                    .UseCollation("NOCASE");

                b.Property<string?>("DownloadId")
                    .HasColumnType("TEXT")
                    .HasColumnName("download_id")
                    .UseCollation("NOCASE");

                b.Property<int>("FileFormat")
                    .HasColumnType("INTEGER")
                    .HasColumnName("file_format");

                b.Property<int>("MessageType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("message_type");

                b.Property<DateOnly?>("UploadDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("upload_date");

                b.Property<DateTime?>("UploadDateTime")
                    .HasColumnType("TEXT")
                    .HasColumnName("upload_date_time");

                b.Property<string>("UploadId")
                    .HasColumnType("TEXT")
                    .HasColumnName("upload_id")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk_staging_message");

                // Unique on the pair (CorrelationId, DocHash). For example, rows (G1, h) and (G2,
                // h) are both allowed, while a second (G1, h) is rejected. NOCASE on both columns
                // means letter case alone never makes two values distinct.
                b.HasIndex("CorrelationId", "DocHash")
                    .IsUnique()
                    .HasDatabaseName("ix_staging_message_correlation_id_doc_hash");

                b.ToTable("staging_message");

                // As in spv_message, EF writes the subtype's MessageType value on insert and uses
                // it to choose the CLR type on read.
                b.HasDiscriminator<int>("MessageType");

                b.UseTphMappingStrategy();
            });

        // Staged signatures keyed by (Hash, CorrelationId), so one signature hash can be staged
        // once per correlation. By contrast, spv_signature is keyed by Hash alone and allows each
        // hash only once in total.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingSignature", b =>
            {
                b.Property<string>("Hash")
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                b.Property<Guid>("CorrelationId")
                    .HasColumnType("TEXT")
                    .HasColumnName("correlation_id")
                    .UseCollation("NOCASE");

                b.Property<string>("CertThumb")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("cert_thumb")
                    .UseCollation("NOCASE");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                b.Property<string>("DocHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("doc_hash")
                    .UseCollation("NOCASE");

                b.Property<bool>("IsValidEnvelope")
                    .HasColumnType("INTEGER")
                    .HasColumnName("is_valid_envelope");

                b.HasKey("Hash", "CorrelationId")
                    .HasName("pk_staging_signature");

                b.ToTable("staging_signature", (string?)null);
            });

        // Clients with a fiscal id, a name and a partner key, all required. None of these columns
        // is indexed or unique, so the same fiscal id can be stored more than once.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedClient", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                b.Property<string>("FiscalId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("fiscal_id")
                    .UseCollation("NOCASE");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("name")
                    .UseCollation("NOCASE");

                b.Property<string>("PartnerKey")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("partner_key")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk_tracked_client");

                b.ToTable("tracked_client", (string?)null);
            });

        // Entries with a generated Id, a required Key and an optional Name, stored in
        // tracked_client_blacklist. Key has no unique index, so the same key can be listed more
        // than once.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedClientBlacklistEntry", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                b.Property<string>("Key")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("key")
                    .UseCollation("NOCASE");

                b.Property<string?>("Name")
                    .HasColumnType("TEXT")
                    .HasColumnName("name")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk_tracked_client_blacklist");

                b.ToTable("tracked_client_blacklist", (string?)null);
            });

        // Tracked files, one per Key as enforced by the unique index below. Other rows refer to
        // these by Id: import_job_file with a cascading key, and staging_file_diff with a nullable
        // one.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedFile", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<int>("Depth")
                    .HasColumnType("INTEGER")
                    .HasColumnName("depth");

                b.Property<string>("Hash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("hash")
                    .UseCollation("NOCASE");

                b.Property<string>("Key")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("key")
                    .UseCollation("NOCASE");

                // LastWrite is nullable and stored as TEXT.
                b.Property<DateTime?>("LastWrite")
                    .HasColumnType("TEXT")
                    .HasColumnName("last_write");

                b.Property<string>("Path")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("path")
                    .UseCollation("NOCASE");

                b.Property<string>("RootKey")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("root_key")
                    .UseCollation("NOCASE");

                b.Property<int>("Size")
                    .HasColumnType("INTEGER")
                    .HasColumnName("size");

                b.HasKey("Id")
                    .HasName("pk_tracked_file");

                // Hash is indexed but not unique, so several tracked files can share one hash.
                b.HasIndex("Hash")
                    .HasDatabaseName("ix_tracked_file_hash");

                // Unique with NOCASE. Keys differing only in letter case collide, so inserting
                // "Dir/File" when "dir/file" already exists fails.
                b.HasIndex("Key")
                    .IsUnique()
                    .HasDatabaseName("ix_tracked_file_key");

                b.ToTable("tracked_file", (string?)null);
            });

        // Catalog keyed by a code of up to 50 characters, a limit SQLite does not enforce. It
        // holds nullable English and Romanian names and descriptions.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbVatexCode", b =>
            {
                b.Property<string>("Code")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT")
                    .HasColumnName("code")
                    .UseCollation("NOCASE");

                b.Property<string>("DescriptionEn")
                    .HasColumnType("TEXT")
                    .HasColumnName("description_en")
                    .UseCollation("NOCASE");

                b.Property<string>("DescriptionRo")
                    .HasColumnType("TEXT")
                    .HasColumnName("description_ro")
                    .UseCollation("NOCASE");

                b.Property<string>("NameEn")
                    .HasColumnType("TEXT")
                    .HasColumnName("name_en")
                    .UseCollation("NOCASE");

                b.Property<string>("NameRo")
                    .HasColumnType("TEXT")
                    .HasColumnName("name_ro")
                    .UseCollation("NOCASE");

                b.HasKey("Code")
                    .HasName("pk_catalog_vatex");

                b.ToTable("catalog_vatex", (string?)null);
            });

        // Folders to watch. The Id is an int, unlike the long ids elsewhere. The table is named
        // path, with primary key pk_path, rather than after the class.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbWatchedFolder", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasColumnName("id");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT")
                    .HasColumnName("created_at");

                b.Property<string>("DisplayPath")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("display_path")
                    .UseCollation("NOCASE");

                // ExtensionFilter is a primitive collection: EF Core stores the whole list of
                // strings in this one TEXT column as a JSON array. It is required, so an empty
                // filter is an empty array, not NULL. Unlike the other text columns here, it has
                // no NOCASE collation.
                b.PrimitiveCollection<string>("ExtensionFilter")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("extension_filter");

                // NormalizedPath is required but has no unique index, so two rows can name the
                // same folder.
                b.Property<string>("NormalizedPath")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("normalized_path")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk_path");

                b.ToTable("path", (string?)null);
            });

        // Seed history entity from a shared utilities namespace, stored in __SeedHistory. Its key
        // and index names follow the same lower-case pattern as the rest of the model.
        modelBuilder.Entity("Seldalia.Utilities.Database.DbSeedHistoryEntry", b =>
            {
                // Guid key with ValueGeneratedOnAdd. EF creates the Guid on the client when the
                // entity is added and stores it as TEXT.
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT")
                    .HasColumnName("id")
                    .UseCollation("NOCASE");

                b.Property<DateTime>("AppliedAtUtc")
                    .HasColumnType("TEXT")
                    .HasColumnName("applied_at_utc");

                // HashValue is nullable, so an entry can record an applied seed without a hash.
                b.Property<string?>("HashValue")
                    .HasColumnType("TEXT")
                    .HasColumnName("hash_value")
                    .UseCollation("NOCASE");

                // SeedKey is required and limited to 200 characters in the model. SQLite itself
                // does not enforce that length.
                b.Property<string>("SeedKey")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT")
                    .HasColumnName("seed_key")
                    .UseCollation("NOCASE");

                b.HasKey("Id")
                    .HasName("pk___seed_history");

                // This index leads with SeedKey and then AppliedAtUtc, so queries for one seed key
                // ordered by time, such as finding its latest application, can seek on it.
                b.HasIndex("SeedKey", "AppliedAtUtc")
                    .HasDatabaseName("ix___seed_history_seed_key_applied_at_utc");

                b.ToTable("__SeedHistory");
            });

        // Invoice subtype of DbSpvMessage, stored in spv_message with discriminator value 1. EF
        // treats its columns as required for invoices, but in the shared table they are NULL on
        // reply and notice rows.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocInvoice", b =>
            {
                b.HasBaseType("Seldalia.InspectorApi.Data.DbSpvMessage");

                b.Property<string>("BuyerHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("buyer_hash")
                    .UseCollation("NOCASE");

                b.Property<string>("DocumentCurrencyCode")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("TEXT")
                    .HasColumnName("document_currency_code")
                    .UseCollation("NOCASE");

                b.Property<string>("DocumentId")
                    .IsRequired()
                    .HasMaxLength(250)
                    .HasColumnType("TEXT")
                    .HasColumnName("document_id")
                    .UseCollation("NOCASE");

                // Amounts are doubles stored as REAL, which is SQLite's 8-byte floating-point
                // type.
                b.Property<double>("DocumentTotal")
                    .HasColumnType("REAL")
                    .HasColumnName("document_total");

                b.Property<int>("DocumentType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("document_type");

                b.Property<DateOnly?>("DueDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("due_date");

                b.Property<int>("EmbeddedFilesCount")
                    .HasColumnType("INTEGER")
                    .HasColumnName("embedded_files_count");

                // IssueDate is a required DateOnly for invoices, while DueDate and
                // VatSheetSelectionDate are nullable. All three are stored as TEXT.
                b.Property<DateOnly>("IssueDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("issue_date");

                b.Property<int>("LineCount")
                    .HasColumnType("INTEGER")
                    .HasColumnName("line_count");

                b.Property<double>("LineTotal")
                    .HasColumnType("REAL")
                    .HasColumnName("line_total");

                b.Property<double>("PayableAmount")
                    .HasColumnType("REAL")
                    .HasColumnName("payable_amount");

                b.Property<double>("PrepaidAmount")
                    .HasColumnType("REAL")
                    .HasColumnName("prepaid_amount");

                // ReplyCount exists on this invoice but not on the staging invoice.
                b.Property<int>("ReplyCount")
                    .HasColumnType("INTEGER")
                    .HasColumnName("reply_count");

                b.Property<string>("SellerHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("seller_hash")
                    .UseCollation("NOCASE");

                b.Property<double>("TaxTotal")
                    .HasColumnType("REAL")
                    .HasColumnName("tax_total");

                b.Property<DateOnly?>("VatSheetSelectionDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("vat_sheet_selection_date");

                // These indexes are named after spv_message because the subtype shares that table.
                // They back the buyer and seller foreign keys declared further down.
                b.HasIndex("BuyerHash")
                    .HasDatabaseName("ix_spv_message_buyer_hash");

                b.HasIndex("SellerHash")
                    .HasDatabaseName("ix_spv_message_seller_hash");

                b.ToTable("spv_message");

                // Rows whose message_type is 1 load as this invoice type.
                b.HasDiscriminator().HasValue(1);
            });

        // Notice subtype with discriminator 3. Its four columns are NULL on other message types,
        // and ErrorSummary has no IsRequired, so it may be NULL even on notices.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocNotice", b =>
            {
                b.HasBaseType("Seldalia.InspectorApi.Data.DbSpvMessage");

                b.Property<string>("EmbeddedUploadId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("embedded_upload_id")
                    .UseCollation("NOCASE");

                b.Property<string>("EmbeddedUploaderFiscalId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("embedded_uploader_fiscal_id")
                    .UseCollation("NOCASE");

                b.Property<string>("ErrorSummary")
                    .HasColumnType("TEXT")
                    .HasColumnName("error_summary")
                    .UseCollation("NOCASE");

                b.Property<string>("UploaderKey")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("uploader_key")
                    .UseCollation("NOCASE");

                b.ToTable("spv_message");

                b.HasDiscriminator().HasValue(3);
            });

        // Reply subtype with discriminator 2, holding a required body and the upload id it
        // targets. TargetUploadId is not a foreign key, so nothing ties it to an existing
        // upload_id.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocReply", b =>
            {
                b.HasBaseType("Seldalia.InspectorApi.Data.DbSpvMessage");

                b.Property<string>("ReplyBody")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("reply_body")
                    .UseCollation("NOCASE");

                b.Property<string>("TargetUploadId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("target_upload_id")
                    .UseCollation("NOCASE");

                b.ToTable("spv_message");

                b.HasDiscriminator().HasValue(2);
            });

        // Staging counterpart of the invoice subtype, with discriminator 1 in staging_message. It
        // keeps embedded files in a plain EmbeddedFilesJson text column instead of an owned
        // collection, it has no ReplyCount, and its BuyerHash and SellerHash are not foreign keys.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingInvoice", b =>
            {
                b.HasBaseType("Seldalia.InspectorApi.Data.DbStagingMessage");

                b.Property<string>("BuyerHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("buyer_hash")
                    .UseCollation("NOCASE");

                b.Property<string>("DocumentCurrencyCode")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("TEXT")
                    .HasColumnName("document_currency_code")
                    .UseCollation("NOCASE");

                b.Property<string>("DocumentId")
                    .IsRequired()
                    .HasMaxLength(250)
                    .HasColumnType("TEXT")
                    .HasColumnName("document_id")
                    .UseCollation("NOCASE");

                b.Property<double>("DocumentTotal")
                    .HasColumnType("REAL")
                    .HasColumnName("document_total");

                b.Property<int>("DocumentType")
                    .HasColumnType("INTEGER")
                    .HasColumnName("document_type");

                b.Property<DateOnly?>("DueDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("due_date");

                b.Property<int>("EmbeddedFilesCount")
                    .HasColumnType("INTEGER")
                    .HasColumnName("embedded_files_count");

                b.Property<string>("EmbeddedFilesJson")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("embedded_files_json")
                    .UseCollation("NOCASE");

                b.Property<DateOnly>("IssueDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("issue_date");

                b.Property<int>("LineCount")
                    .HasColumnType("INTEGER")
                    .HasColumnName("line_count");

                b.Property<double>("LineTotal")
                    .HasColumnType("REAL")
                    .HasColumnName("line_total");

                b.Property<double>("PayableAmount")
                    .HasColumnType("REAL")
                    .HasColumnName("payable_amount");

                b.Property<double>("PrepaidAmount")
                    .HasColumnType("REAL")
                    .HasColumnName("prepaid_amount");

                b.Property<string>("SellerHash")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("seller_hash")
                    .UseCollation("NOCASE");

                b.Property<double>("TaxTotal")
                    .HasColumnType("REAL")
                    .HasColumnName("tax_total");

                b.Property<DateOnly?>("VatSheetSelectionDate")
                    .HasColumnType("TEXT")
                    .HasColumnName("vat_sheet_selection_date");

                b.ToTable("staging_message");

                // Discriminator values match across both hierarchies: 1 is invoice, 2 reply and 3
                // notice. A message_type copied from one table to the other therefore keeps its
                // meaning.
                b.HasDiscriminator().HasValue(1);
            });

        // Staging notice with discriminator 3 and the same columns as the spv_message notice.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingNotice", b =>
            {
                b.HasBaseType("Seldalia.InspectorApi.Data.DbStagingMessage");

                b.Property<string>("EmbeddedUploadId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("embedded_upload_id")
                    .UseCollation("NOCASE");

                b.Property<string>("EmbeddedUploaderFiscalId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("embedded_uploader_fiscal_id")
                    .UseCollation("NOCASE");

                b.Property<string>("ErrorSummary")
                    .HasColumnType("TEXT")
                    .HasColumnName("error_summary")
                    .UseCollation("NOCASE");

                b.Property<string>("UploaderKey")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("uploader_key")
                    .UseCollation("NOCASE");

                b.ToTable("staging_message");

                b.HasDiscriminator().HasValue(3);
            });

        // Staging reply with discriminator 2 and the same two required columns as the spv_message
        // reply.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingReply", b =>
            {
                b.HasBaseType("Seldalia.InspectorApi.Data.DbStagingMessage");

                b.Property<string>("ReplyBody")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("reply_body")
                    .UseCollation("NOCASE");

                b.Property<string>("TargetUploadId")
                    .IsRequired()
                    .HasColumnType("TEXT")
                    .HasColumnName("target_upload_id")
                    .UseCollation("NOCASE");

                b.ToTable("staging_message");

                b.HasDiscriminator().HasValue(2);
            });

        // Both relationships are required and cascade. Deleting an import job deletes its
        // import_job_file rows, and deleting a tracked file deletes every import_job_file row that
        // points at it.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobFile", b =>
            {
                // WithMany() without a name means DbImportJob has no collection navigation back to
                // these rows.
                b.HasOne("Seldalia.InspectorApi.Data.DbImportJob", "ImportJob")
                    .WithMany()
                    .HasForeignKey("ImportJobId")
                    .HasConstraintName("fk_import_job_file_import_job_import_job_id")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // TrackingGroupFiles is the inverse collection on DbTrackedFile, so a tracked file
                // can be loaded together with its import-job links.
                b.HasOne("Seldalia.InspectorApi.Data.DbTrackedFile", "TrackedFile")
                    .WithMany("TrackingGroupFiles")
                    .HasForeignKey("TrackedFileId")
                    .HasConstraintName("fk_import_job_file_tracked_file_tracked_file_id")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ImportJob");

                b.Navigation("TrackedFile");
            });

        // Deleting an import job or a message removes the links between them, but never the
        // message or the job on the other side.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobMessage", b =>
            {
                b.HasOne("Seldalia.InspectorApi.Data.DbImportJob", "ImportJob")
                    .WithMany()
                    .HasForeignKey("ImportJobId")
                    .HasConstraintName("fk_import_job_message_import_job_import_job_id")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // The foreign key points at the hierarchy base, so a link can reference an
                // invoice, reply or notice row alike.
                b.HasOne("Seldalia.InspectorApi.Data.DbSpvMessage", "Message")
                    .WithMany()
                    .HasForeignKey("MessageId")
                    .HasConstraintName("fk_import_job_message_spv_message_message_id")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ImportJob");

                b.Navigation("Message");
            });

        // These relationships have nullable keys and no OnDelete, so EF Core's default for
        // optional relationships applies. The database does not cascade, and EF sets MasterFileId
        // or StagingFileId to null only on dependents it is tracking. If untracked rows still
        // refer to a deleted file, SQLite rejects the delete while foreign key checks are on.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFileDiff", b =>
            {
                b.HasOne("Seldalia.InspectorApi.Data.DbTrackedFile", "MasterFile")
                    .WithMany()
                    .HasForeignKey("MasterFileId")
                    .HasConstraintName("fk_staging_file_diff_tracked_file_master_file_id");

                b.HasOne("Seldalia.InspectorApi.Data.DbStagingFile", "StagingFile")
                    .WithMany()
                    .HasForeignKey("StagingFileId")
                    .HasConstraintName("fk_staging_file_diff_staging_file_staging_file_id");

                b.Navigation("MasterFile");

                b.Navigation("StagingFile");
            });

        // Buyer and seller are both required and cascade. Deleting a party variant deletes every
        // invoice where it is buyer or seller, and through import_job_message's cascade, the links
        // to those invoices. On reply and notice rows buyer_hash and seller_hash are NULL, which
        // SQLite foreign keys do not check.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocInvoice", b =>
            {
                b.HasOne("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", "Buyer")
                    .WithMany("BuyerInvoices")
                    .HasForeignKey("BuyerHash")
                    .HasConstraintName("fk_spv_message_registry_party_variant_buyer_hash")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", "Seller")
                    .WithMany("SellerInvoices")
                    .HasForeignKey("SellerHash")
                    .HasConstraintName("fk_spv_message_registry_party_variant_seller_hash")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // EmbeddedFiles is an owned collection mapped with ToJson. Its items are
                // serialized into one JSON column, embedded_files, of the owning spv_message row
                // rather than into a table of their own.
                b.OwnsMany("Seldalia.InspectorApi.Services.InvoiceEmbeddedFile", "EmbeddedFiles", b1 =>
                    {
                        // DbSpvDocInvoiceId is a shadow key pointing at the owner, and
                        // __synthesizedOrdinal is the item's position in the collection. Together
                        // they form the key that identifies one item.
                        b1.Property<long>("DbSpvDocInvoiceId")
                            .HasColumnType("INTEGER");

                        b1.Property<int>("__synthesizedOrdinal")
                            .ValueGeneratedOnAddOrUpdate()
                            .HasColumnType("INTEGER");

                        // FileName, Key and MimeType are required inside each JSON item, and Size
                        // is an int.
                        b1.Property<string>("FileName")
                            .IsRequired()
                            .UseCollation("NOCASE")
                            .HasColumnType("TEXT");

                        b1.Property<string>("Key")
                            .IsRequired()
                            .UseCollation("NOCASE")
                            .HasColumnType("TEXT");

                        b1.Property<string>("MimeType")
                            .IsRequired()
                            .UseCollation("NOCASE")
                            .HasColumnType("TEXT");

                        b1.Property<int>("Size")
                            .HasColumnType("INTEGER");

                        b1.HasKey("DbSpvDocInvoiceId", "__synthesizedOrdinal");

                        // ToTable here only names the owner's table. The items are not a table of
                        // their own.
                        b1.ToTable("spv_message");

                        b1.ToJson("embedded_files");

                        // The owner link reuses the DbSpvDocInvoiceId shadow key. Because the
                        // items live inside the owner row, deleting the invoice row removes them
                        // with it.
                        b1.WithOwner()
                            .HasForeignKey("DbSpvDocInvoiceId")
                            .HasConstraintName("fk_spv_message_spv_message_db_spv_doc_invoice_id");
                    });

                // These navigation declarations bind the invoice's Buyer, EmbeddedFiles and Seller
                // properties to the relationships above.
                b.Navigation("Buyer");

                b.Navigation("EmbeddedFiles");

                b.Navigation("Seller");
            });

        // Inverse collections of the buyer and seller relationships. One party variant can be the
        // buyer on many invoices and the seller on many others.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", b =>
            {
                b.Navigation("BuyerInvoices");

                b.Navigation("SellerInvoices");
            });

        // TrackingGroupFiles is the inverse of DbImportJobFile.TrackedFile. It is declared here so
        // the model records the navigation on the tracked-file side as well.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedFile", b =>
            {
                b.Navigation("TrackingGroupFiles");
            });
#pragma warning restore 612, 618
    }
}
