/*
 * Describes to EF Core the whole SQLite model as it stands once the Initial migration has been
 * applied: each entity type with its table, column names, store types, keys and indexes. The
 * method first declares the plain entity types, then the three table-per-hierarchy subtypes of
 * each message root, and last, in separate blocks, the relationships and inverse navigations that
 * link them. The string and Guid columns use SQLite's NOCASE collation, so primary keys, unique
 * indexes and comparisons on them ignore ASCII letter case. Dates, times and Guids are stored as
 * TEXT, booleans as INTEGER and monetary totals as REAL.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace Seldalia.InspectorApi.Migrations
{
public partial class Initial : Migration
{
    /// <summary>
    /// EF Core calls this to build the migration's TargetModel. It only builds model metadata and
    /// runs no SQL, so editing it changes what the tooling thinks the schema is, not the database
    /// itself.
    /// </summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // Records the EF Core product version the model was built with. It is an annotation only
        // and alters no table or column.
        modelBuilder.HasAnnotation("ProductVersion", "9.0.0");
        // Key-value settings keyed by Key alone. Because of NOCASE, "Theme" and "theme" name the
        // same row, and inserting the second after the first violates pk_app_setting. Value may be
        // null.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbAppSetting", b =>
        {
            b.Property<string>("Key").HasColumnType("TEXT").HasColumnName("key").UseCollation("NOCASE");
            b.Property<string>("Value").HasColumnType("TEXT").HasColumnName("value").UseCollation("NOCASE");
            b.HasKey("Key").HasName("pk_app_setting");
            b.ToTable("app_setting", (string)null);
        });
        // Country catalog keyed by IsoCode. SQLite does not enforce the length of TEXT columns, so
        // the limit of 3 exists only in the model. The columns named group and order are SQL
        // keywords: EF quotes identifiers itself, but hand-written SQL must quote them, as in
        // "order".
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbCountry", b =>
        {
            b.Property<string>("IsoCode").HasMaxLength(3).HasColumnType("TEXT").HasColumnName("iso_code").UseCollation("NOCASE");
            b.Property<string>("Group").IsRequired().HasColumnType("TEXT").HasColumnName("group").UseCollation("NOCASE");
            b.Property<int>("Order").HasColumnType("INTEGER").HasColumnName("order");
            b.Property<string>("RomanianLong").IsRequired().HasColumnType("TEXT").HasColumnName("romanian_long").UseCollation("NOCASE");
            b.Property<string>("RomanianShort").IsRequired().HasColumnType("TEXT").HasColumnName("romanian_short").UseCollation("NOCASE");
            b.HasKey("IsoCode").HasName("pk_catalog_country");
            b.ToTable("catalog_country", (string)null);
        });
        // A job row on its own, with no foreign keys. started_at and stats_json are the only
        // nullable columns, so a job can be saved before a start time or stats text exist.
        // DurationMs is a 64-bit integer, while the file and error counts are 32-bit.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJob", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<int>("DiscoveredFiles").HasColumnType("INTEGER").HasColumnName("discovered_files");
            b.Property<long>("DurationMs").HasColumnType("INTEGER").HasColumnName("duration_ms");
            b.Property<DateTime>("SavedAt").HasColumnType("TEXT").HasColumnName("saved_at");
            b.Property<DateTime?>("StartedAt").HasColumnType("TEXT").HasColumnName("started_at");
            b.Property<string>("StatsJson").HasColumnType("TEXT").HasColumnName("stats_json").UseCollation("NOCASE");
            b.Property<int>("TotalErrors").HasColumnType("INTEGER").HasColumnName("total_errors");
            b.HasKey("Id").HasName("pk_import_job");
            b.ToTable("import_job", (string)null);
        });
        // Links a job to a tracked file and keeps the file's hash as a separate column. Both links
        // are required relationships, declared further down.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobFile", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<string>("FileHash").IsRequired().HasColumnType("TEXT").HasColumnName("file_hash").UseCollation("NOCASE");
            b.Property<long>("ImportJobId").HasColumnType("INTEGER").HasColumnName("import_job_id");
            b.Property<long>("TrackedFileId").HasColumnType("INTEGER").HasColumnName("tracked_file_id");
            b.HasKey("Id").HasName("pk_import_job_file");
            b.HasIndex("TrackedFileId").HasDatabaseName("ix_import_job_file_tracked_file_id");
            // Not unique, so the same hash may appear more than once in one job. Because
            // ImportJobId is its leading column, this index also serves lookups by job alone,
            // which is why ImportJobId gets no index of its own here.
            b.HasIndex("ImportJobId", "FileHash").HasDatabaseName("ix_import_job_file_import_job_id_file_hash");
            b.ToTable("import_job_file", (string)null);
        });
        // Error rows for a job. ImportJobId is a plain column: this model declares no relationship
        // for it, so the database neither checks it nor deletes these rows with their job.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobFileError", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<int>("Depth").HasColumnType("INTEGER").HasColumnName("depth");
            b.Property<int>("ErrorType").HasColumnType("INTEGER").HasColumnName("error_type");
            // FileType, Hash and Size are nullable, so an error row can exist without them. The
            // required columns are Key, Path, PathListJson, Depth and ErrorType.
            b.Property<int?>("FileType").HasColumnType("INTEGER").HasColumnName("file_type");
            b.Property<string>("Hash").HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<long>("ImportJobId").HasColumnType("INTEGER").HasColumnName("import_job_id");
            b.Property<string>("Key").IsRequired().HasColumnType("TEXT").HasColumnName("key").UseCollation("NOCASE");
            b.Property<string>("Path").IsRequired().HasColumnType("TEXT").HasColumnName("path").UseCollation("NOCASE");
            b.Property<string>("PathListJson").IsRequired().HasColumnType("TEXT").HasColumnName("path_list_json").UseCollation("NOCASE");
            b.Property<int?>("Size").HasColumnType("INTEGER").HasColumnName("size");
            b.HasKey("Id").HasName("pk_import_job_file_error");
            b.ToTable("import_job_file_error", (string)null);
        });
        // Join rows between jobs and stored messages, each side indexed for lookup. No index makes
        // the pair unique, so the database does not stop the same message being linked to one job
        // twice.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobMessage", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<long>("ImportJobId").HasColumnType("INTEGER").HasColumnName("import_job_id");
            b.Property<long>("MessageId").HasColumnType("INTEGER").HasColumnName("message_id");
            b.HasKey("Id").HasName("pk_import_job_message");
            b.HasIndex("ImportJobId").HasDatabaseName("ix_import_job_message_import_job_id");
            b.HasIndex("MessageId").HasDatabaseName("ix_import_job_message_message_id");
            b.ToTable("import_job_message", (string)null);
        });
        // Certificates keyed by thumbprint. Under NOCASE, thumbprints written in upper and lower
        // case hex compare equal, so they map to one row. Source is stored as a plain integer, and
        // the validity window is two required TEXT timestamps.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbKnownCertificate", b =>
        {
            b.Property<string>("Thumbprint").HasColumnType("TEXT").HasColumnName("thumbprint").UseCollation("NOCASE");
            b.Property<string>("CertBase64").IsRequired().HasColumnType("TEXT").HasColumnName("cert_base64").UseCollation("NOCASE");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("IssuerName").HasColumnType("TEXT").HasColumnName("issuer_name").UseCollation("NOCASE");
            b.Property<string>("IssuerOrg").HasColumnType("TEXT").HasColumnName("issuer_org").UseCollation("NOCASE");
            b.Property<string>("SerialNumber").IsRequired().HasColumnType("TEXT").HasColumnName("serial_number").UseCollation("NOCASE");
            b.Property<int>("Source").HasColumnType("INTEGER").HasColumnName("source");
            b.Property<string>("SubjectName").HasColumnType("TEXT").HasColumnName("subject_name").UseCollation("NOCASE");
            b.Property<string>("SubjectOrg").HasColumnType("TEXT").HasColumnName("subject_org").UseCollation("NOCASE");
            b.Property<DateTime>("ValidFrom").HasColumnType("TEXT").HasColumnName("valid_from");
            b.Property<DateTime>("ValidTo").HasColumnType("TEXT").HasColumnName("valid_to");
            b.HasKey("Thumbprint").HasName("pk_known_certificate");
            b.HasIndex("Thumbprint").HasDatabaseName("ix_known_certificate_thumbprint");
            b.ToTable("known_certificate", (string)null);
        });
        // Measurement catalog keyed by Code. The 10-character limit is not enforced by SQLite.
        // Only Code and Order are required; every name and abbreviation column accepts null.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbMeasurement", b =>
        {
            b.Property<string>("Code").HasMaxLength(10).HasColumnType("TEXT").HasColumnName("code").UseCollation("NOCASE");
            b.Property<string>("AbbreviationEn").HasColumnType("TEXT").HasColumnName("abbreviation_en").UseCollation("NOCASE");
            b.Property<string>("AbbreviationRo").HasColumnType("TEXT").HasColumnName("abbreviation_ro").UseCollation("NOCASE");
            b.Property<string>("NameOursEn").HasColumnType("TEXT").HasColumnName("name_ours_en").UseCollation("NOCASE");
            b.Property<string>("NameOursRo").HasColumnType("TEXT").HasColumnName("name_ours_ro").UseCollation("NOCASE");
            b.Property<string>("NameTheirsEn").HasColumnType("TEXT").HasColumnName("name_theirs_en").UseCollation("NOCASE");
            b.Property<string>("NameTheirsRo").HasColumnType("TEXT").HasColumnName("name_theirs_ro").UseCollation("NOCASE");
            b.Property<int>("Order").HasColumnType("INTEGER").HasColumnName("order");
            b.HasKey("Code").HasName("pk_catalog_measurement");
            b.ToTable("catalog_measurement", (string)null);
        });
        // Has the same certificate columns as known_certificate, less CreatedAt and Source, in its
        // own table. The two tables have no relationship, so a thumbprint may appear in both.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryDiscoveredCert", b =>
        {
            b.Property<string>("Thumbprint").HasColumnType("TEXT").HasColumnName("thumbprint").UseCollation("NOCASE");
            b.Property<string>("CertBase64").IsRequired().HasColumnType("TEXT").HasColumnName("cert_base64").UseCollation("NOCASE");
            b.Property<string>("IssuerName").HasColumnType("TEXT").HasColumnName("issuer_name").UseCollation("NOCASE");
            b.Property<string>("IssuerOrg").HasColumnType("TEXT").HasColumnName("issuer_org").UseCollation("NOCASE");
            b.Property<string>("SerialNumber").IsRequired().HasColumnType("TEXT").HasColumnName("serial_number").UseCollation("NOCASE");
            b.Property<string>("SubjectName").HasColumnType("TEXT").HasColumnName("subject_name").UseCollation("NOCASE");
            b.Property<string>("SubjectOrg").HasColumnType("TEXT").HasColumnName("subject_org").UseCollation("NOCASE");
            b.Property<DateTime>("ValidFrom").HasColumnType("TEXT").HasColumnName("valid_from");
            b.Property<DateTime>("ValidTo").HasColumnType("TEXT").HasColumnName("valid_to");
            b.HasKey("Thumbprint").HasName("pk_registry_discovered_cert");
            b.HasIndex("Thumbprint").HasDatabaseName("ix_registry_discovered_cert_thumbprint");
            b.ToTable("registry_discovered_cert", (string)null);
        });
        // File contents keyed by their hash and held in a required BLOB. The raw length and the
        // stored length are separate columns, next to an integer storage format. The reference
        // name and modification time are optional.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryFileContent", b =>
        {
            b.Property<string>("Hash").HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<byte[]>("Content").IsRequired().HasColumnType("BLOB").HasColumnName("content");
            b.Property<long>("RawLength").HasColumnType("INTEGER").HasColumnName("raw_length");
            b.Property<string>("ReferenceFileName").HasColumnType("TEXT").HasColumnName("reference_file_name").UseCollation("NOCASE");
            b.Property<DateTime?>("ReferenceLastModified").HasColumnType("TEXT").HasColumnName("reference_last_modified");
            b.Property<int>("StorageFormat").HasColumnType("INTEGER").HasColumnName("storage_format");
            b.Property<long>("StoreLength").HasColumnType("INTEGER").HasColumnName("store_length");
            b.HasKey("Hash").HasName("pk_registry_file_content");
            b.HasIndex("Hash").HasDatabaseName("ix_registry_file_content_hash");
            b.ToTable("registry_file_content", (string)null);
        });
        // Party records keyed by Hash. Invoices point at them through buyer_hash and seller_hash
        // further down, with cascade delete. Key and KeyType each have a non-unique index, so
        // several variants may share a Key.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", b =>
        {
            b.Property<string>("Hash").HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<string>("CountryCode").IsRequired().HasColumnType("TEXT").HasColumnName("country_code").UseCollation("NOCASE");
            b.Property<string>("FiscalId").IsRequired().HasColumnType("TEXT").HasColumnName("fiscal_id").UseCollation("NOCASE");
            b.Property<string>("Key").IsRequired().HasColumnType("TEXT").HasColumnName("key").UseCollation("NOCASE");
            b.Property<int>("KeyType").HasColumnType("INTEGER").HasColumnName("key_type");
            b.Property<string>("LegalForm").HasColumnType("TEXT").HasColumnName("legal_form").UseCollation("NOCASE");
            b.Property<string>("LegalName").IsRequired().HasColumnType("TEXT").HasColumnName("legal_name").UseCollation("NOCASE");
            b.Property<string>("MiscCompanyId").HasColumnType("TEXT").HasColumnName("misc_company_id").UseCollation("NOCASE");
            b.Property<string>("TradeRegistryId").HasColumnType("TEXT").HasColumnName("trade_registry_id").UseCollation("NOCASE");
            b.HasKey("Hash").HasName("pk_registry_party_variant");
            b.HasIndex("Hash").HasDatabaseName("ix_registry_party_variant_hash");
            b.HasIndex("Key").HasDatabaseName("ix_registry_party_variant_key");
            b.HasIndex("KeyType").HasDatabaseName("ix_registry_party_variant_key_type");
            b.ToTable("registry_party_variant", (string)null);
        });
        // One row per (MessageId, Path) pair, holding a min and max count. Under NOCASE, paths
        // that differ only in case, such as message 7 with "/Invoice/ID" and "/invoice/id",
        // collide on pk_schema_path_stats. MessageId is not declared as a relationship to
        // spv_message.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSchemaPathStats", b =>
        {
            b.Property<long>("MessageId").HasColumnType("INTEGER").HasColumnName("message_id");
            b.Property<string>("Path").HasColumnType("TEXT").HasColumnName("path").UseCollation("NOCASE");
            b.Property<int>("MaxCount").HasColumnType("INTEGER").HasColumnName("max_count");
            b.Property<int>("MinCount").HasColumnType("INTEGER").HasColumnName("min_count");
            b.HasKey("MessageId", "Path").HasName("pk_schema_path_stats");
            b.ToTable("schema_path_stats", (string)null);
        });
        // Uses a surrogate Id instead of the stats table's composite key, so any number of value
        // rows, including duplicates, can exist for one message and path. Value may be null.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSchemaPathValues", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<long>("MessageId").HasColumnType("INTEGER").HasColumnName("message_id");
            b.Property<string>("Path").IsRequired().HasColumnType("TEXT").HasColumnName("path").UseCollation("NOCASE");
            b.Property<string>("Value").HasColumnType("TEXT").HasColumnName("value").UseCollation("NOCASE");
            b.HasKey("Id").HasName("pk_schema_path_values");
            b.ToTable("schema_path_values", (string)null);
        });
        // Root of a table-per-hierarchy over spv_message. Invoice, reply and notice subtypes add
        // their columns to this same table. CreatedAt, DocHash, FileFormat and MessageType are
        // required. The upload date is kept both as a date-only column and as a nullable
        // timestamp.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvMessage", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("DocHash").IsRequired().HasColumnType("TEXT").HasColumnName("doc_hash").UseCollation("NOCASE");
            b.Property<string>("DownloadId").HasColumnType("TEXT").HasColumnName("download_id").UseCollation("NOCASE");
            b.Property<int>("FileFormat").HasColumnType("INTEGER").HasColumnName("file_format");
            b.Property<int>("MessageType").HasColumnType("INTEGER").HasColumnName("message_type");
            b.Property<DateOnly?>("UploadDate").HasColumnType("TEXT").HasColumnName("upload_date");
            b.Property<DateTime?>("UploadDateTime").HasColumnType("TEXT").HasColumnName("upload_date_time");
            b.Property<string>("UploadId").HasColumnType("TEXT").HasColumnName("upload_id").UseCollation("NOCASE");
            b.HasKey("Id").HasName("pk_spv_message");
            // Unique with NOCASE, so a second message whose DocHash differs only in letter case is
            // still rejected at insert. UploadId and MessageType have ordinary non-unique indexes.
            b.HasIndex("DocHash").IsUnique().HasDatabaseName("ix_spv_message_doc_hash");
            b.HasIndex("MessageType").HasDatabaseName("ix_spv_message_message_type");
            b.HasIndex("UploadId").HasDatabaseName("ix_spv_message_upload_id");
            b.ToTable("spv_message");
            // Uses the existing MessageType property as the discriminator, so its stored value
            // picks the CLR type when a row loads. The subtype blocks below assign 1 to invoices,
            // 2 to replies and 3 to notices.
            b.HasDiscriminator<int>("MessageType");
            // With TPH, a subtype's columns are null on rows of the other subtypes. Properties
            // marked IsRequired on a subtype are therefore checked by EF Core, not by a NOT NULL
            // column.
            b.UseTphMappingStrategy();
        });
        // Signatures keyed by their own hash. DocHash and CertThumb are required plain columns
        // with no relationship declared to spv_message or known_certificate, so the database
        // checks neither reference.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvSignature", b =>
        {
            b.Property<string>("Hash").HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<string>("CertThumb").IsRequired().HasColumnType("TEXT").HasColumnName("cert_thumb").UseCollation("NOCASE");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("DocHash").IsRequired().HasColumnType("TEXT").HasColumnName("doc_hash").UseCollation("NOCASE");
            b.Property<bool>("IsValidEnvelope").HasColumnType("INTEGER").HasColumnName("is_valid_envelope");
            b.HasKey("Hash").HasName("pk_spv_signature");
            b.HasIndex("Hash").HasDatabaseName("ix_spv_signature_hash");
            // The two composite indexes cover lookups by certificate, optionally narrowed by the
            // envelope flag (stored as INTEGER 0 or 1), and lookups by document, optionally
            // narrowed by certificate.
            b.HasIndex("CertThumb", "IsValidEnvelope").HasDatabaseName("ix_spv_signature_cert_thumb_is_valid_envelope");
            b.HasIndex("DocHash", "CertThumb").HasDatabaseName("ix_spv_signature_doc_hash_cert_thumb");
            b.ToTable("spv_signature", (string)null);
        });
        // Staging copy of file metadata, grouped by CorrelationId, which has no index. The last
        // write is split into a nullable date and a nullable timestamp. Size is a required 32-bit
        // integer, as it is in tracked_file.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFile", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<Guid>("CorrelationId").HasColumnType("TEXT").HasColumnName("correlation_id").UseCollation("NOCASE");
            b.Property<int>("Depth").HasColumnType("INTEGER").HasColumnName("depth");
            b.Property<string>("DownloadId").HasColumnType("TEXT").HasColumnName("download_id").UseCollation("NOCASE");
            b.Property<int>("FileType").HasColumnType("INTEGER").HasColumnName("file_type");
            b.Property<string>("Hash").IsRequired().HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<string>("Key").IsRequired().HasColumnType("TEXT").HasColumnName("key").UseCollation("NOCASE");
            b.Property<DateOnly?>("LastWriteDate").HasColumnType("TEXT").HasColumnName("last_write_date");
            b.Property<DateTime?>("LastWriteTime").HasColumnType("TEXT").HasColumnName("last_write_time");
            b.Property<string>("Path").IsRequired().HasColumnType("TEXT").HasColumnName("path").UseCollation("NOCASE");
            b.Property<string>("RootKey").IsRequired().HasColumnType("TEXT").HasColumnName("root_key").UseCollation("NOCASE");
            b.Property<int>("Size").HasColumnType("INTEGER").HasColumnName("size");
            b.Property<string>("UploadId").HasColumnType("TEXT").HasColumnName("upload_id").UseCollation("NOCASE");
            b.HasKey("Id").HasName("pk_staging_file");
            b.ToTable("staging_file", (string)null);
        });
        // Pairs a staging file with a tracked master file under an integer Status. Both ids are
        // nullable, so a row can name only one side or neither. The correlation and depth are
        // copied onto the row instead of being read through a join.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFileDiff", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<Guid>("CorrelationId").HasColumnType("TEXT").HasColumnName("correlation_id").UseCollation("NOCASE");
            b.Property<int>("Depth").HasColumnType("INTEGER").HasColumnName("depth");
            b.Property<long?>("MasterFileId").HasColumnType("INTEGER").HasColumnName("master_file_id");
            b.Property<long?>("StagingFileId").HasColumnType("INTEGER").HasColumnName("staging_file_id");
            b.Property<int>("Status").HasColumnType("INTEGER").HasColumnName("status");
            b.HasKey("Id").HasName("pk_staging_file_diff");
            b.HasIndex("MasterFileId").HasDatabaseName("ix_staging_file_diff_master_file_id");
            b.HasIndex("StagingFileId").HasDatabaseName("ix_staging_file_diff_staging_file_id");
            b.ToTable("staging_file_diff", (string)null);
        });
        // Has the same shape as import_job_file_error, but ties rows to a CorrelationId and
        // RootKey instead of an ImportJobId. Hash, FileType and Size are again optional.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFileError", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<Guid>("CorrelationId").HasColumnType("TEXT").HasColumnName("correlation_id").UseCollation("NOCASE");
            b.Property<int>("Depth").HasColumnType("INTEGER").HasColumnName("depth");
            b.Property<int>("ErrorType").HasColumnType("INTEGER").HasColumnName("error_type");
            b.Property<int?>("FileType").HasColumnType("INTEGER").HasColumnName("file_type");
            b.Property<string>("Hash").HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<string>("Key").IsRequired().HasColumnType("TEXT").HasColumnName("key").UseCollation("NOCASE");
            b.Property<string>("Path").IsRequired().HasColumnType("TEXT").HasColumnName("path").UseCollation("NOCASE");
            b.Property<string>("PathListJson").IsRequired().HasColumnType("TEXT").HasColumnName("path_list_json").UseCollation("NOCASE");
            b.Property<string>("RootKey").IsRequired().HasColumnType("TEXT").HasColumnName("root_key").UseCollation("NOCASE");
            b.Property<int?>("Size").HasColumnType("INTEGER").HasColumnName("size");
            b.HasKey("Id").HasName("pk_staging_file_error");
            b.ToTable("staging_file_error", (string)null);
        });
        // Staging counterpart of spv_message: the same columns plus CorrelationId, with the same
        // discriminator scheme in staging_message.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingMessage", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<Guid>("CorrelationId").HasColumnType("TEXT").HasColumnName("correlation_id").UseCollation("NOCASE");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("DocHash").IsRequired().HasColumnType("TEXT").HasColumnName("doc_hash").UseCollation("NOCASE");
            b.Property<string>("DownloadId").HasColumnType("TEXT").HasColumnName("download_id").UseCollation("NOCASE");
            b.Property<int>("FileFormat").HasColumnType("INTEGER").HasColumnName("file_format");
            b.Property<int>("MessageType").HasColumnType("INTEGER").HasColumnName("message_type");
            b.Property<DateOnly?>("UploadDate").HasColumnType("TEXT").HasColumnName("upload_date");
            b.Property<DateTime?>("UploadDateTime").HasColumnType("TEXT").HasColumnName("upload_date_time");
            b.Property<string>("UploadId").HasColumnType("TEXT").HasColumnName("upload_id").UseCollation("NOCASE");
            b.HasKey("Id").HasName("pk_staging_message");
            // The unique index spans CorrelationId and DocHash, so one document can be staged once
            // per correlation. For example, hash "ab12" twice under correlation X fails, while
            // "ab12" under X and "AB12" under Y both succeed. "ab12" and "AB12" under X still
            // collide because of NOCASE.
            b.HasIndex("CorrelationId", "DocHash").IsUnique().HasDatabaseName("ix_staging_message_correlation_id_doc_hash");
            b.ToTable("staging_message");
            b.HasDiscriminator<int>("MessageType");
            b.UseTphMappingStrategy();
        });
        // The composite key (Hash, CorrelationId) lets one signature hash be staged once per
        // correlation. spv_signature instead keys on Hash alone, so it holds each hash only once
        // overall.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingSignature", b =>
        {
            b.Property<string>("Hash").HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<Guid>("CorrelationId").HasColumnType("TEXT").HasColumnName("correlation_id").UseCollation("NOCASE");
            b.Property<string>("CertThumb").IsRequired().HasColumnType("TEXT").HasColumnName("cert_thumb").UseCollation("NOCASE");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("DocHash").IsRequired().HasColumnType("TEXT").HasColumnName("doc_hash").UseCollation("NOCASE");
            b.Property<bool>("IsValidEnvelope").HasColumnType("INTEGER").HasColumnName("is_valid_envelope");
            b.HasKey("Hash", "CorrelationId").HasName("pk_staging_signature");
            b.ToTable("staging_signature", (string)null);
        });
        // Client records with required fiscal id, name and partner key. No index or uniqueness is
        // declared on any of them, so the database accepts duplicates.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedClient", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("FiscalId").IsRequired().HasColumnType("TEXT").HasColumnName("fiscal_id").UseCollation("NOCASE");
            b.Property<string>("Name").IsRequired().HasColumnType("TEXT").HasColumnName("name").UseCollation("NOCASE");
            b.Property<string>("PartnerKey").IsRequired().HasColumnType("TEXT").HasColumnName("partner_key").UseCollation("NOCASE");
            b.HasKey("Id").HasName("pk_tracked_client");
            b.ToTable("tracked_client", (string)null);
        });
        // Blacklist entries keyed by a surrogate Id. Key is required and Name optional, and
        // nothing makes Key unique.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedClientBlacklistEntry", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("Key").IsRequired().HasColumnType("TEXT").HasColumnName("key").UseCollation("NOCASE");
            b.Property<string>("Name").HasColumnType("TEXT").HasColumnName("name").UseCollation("NOCASE");
            b.HasKey("Id").HasName("pk_tracked_client_blacklist");
            b.ToTable("tracked_client_blacklist", (string)null);
        });
        // Files keyed by a surrogate Id. Key is unique (case-insensitively) while Hash is only
        // indexed, so two tracked files with different keys can share one content hash, but one
        // key can never appear twice.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedFile", b =>
        {
            b.Property<long>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<int>("Depth").HasColumnType("INTEGER").HasColumnName("depth");
            b.Property<string>("Hash").IsRequired().HasColumnType("TEXT").HasColumnName("hash").UseCollation("NOCASE");
            b.Property<string>("Key").IsRequired().HasColumnType("TEXT").HasColumnName("key").UseCollation("NOCASE");
            b.Property<DateTime?>("LastWrite").HasColumnType("TEXT").HasColumnName("last_write");
            b.Property<string>("Path").IsRequired().HasColumnType("TEXT").HasColumnName("path").UseCollation("NOCASE");
            b.Property<string>("RootKey").IsRequired().HasColumnType("TEXT").HasColumnName("root_key").UseCollation("NOCASE");
            b.Property<int>("Size").HasColumnType("INTEGER").HasColumnName("size");
            b.HasKey("Id").HasName("pk_tracked_file");
            b.HasIndex("Hash").HasDatabaseName("ix_tracked_file_hash");
            b.HasIndex("Key").IsUnique().HasDatabaseName("ix_tracked_file_key");
            b.ToTable("tracked_file", (string)null);
        });
        // VAT exemption catalog keyed by Code, with a 50-character limit that SQLite does not
        // enforce. Every name and description column is optional.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbVatexCode", b =>
        {
            b.Property<string>("Code").HasMaxLength(50).HasColumnType("TEXT").HasColumnName("code").UseCollation("NOCASE");
            b.Property<string>("DescriptionEn").HasColumnType("TEXT").HasColumnName("description_en").UseCollation("NOCASE");
            b.Property<string>("DescriptionRo").HasColumnType("TEXT").HasColumnName("description_ro").UseCollation("NOCASE");
            b.Property<string>("NameEn").HasColumnType("TEXT").HasColumnName("name_en").UseCollation("NOCASE");
            b.Property<string>("NameRo").HasColumnType("TEXT").HasColumnName("name_ro").UseCollation("NOCASE");
            b.HasKey("Code").HasName("pk_catalog_vatex");
            b.ToTable("catalog_vatex", (string)null);
        });
        // Maps to a table named path with a 32-bit Id, where the other surrogate keys are 64-bit.
        // normalized_path has no index, so the database does not stop the same normalized path
        // from being stored twice.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbWatchedFolder", b =>
        {
            b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER").HasColumnName("id");
            b.Property<DateTime>("CreatedAt").HasColumnType("TEXT").HasColumnName("created_at");
            b.Property<string>("DisplayPath").IsRequired().HasColumnType("TEXT").HasColumnName("display_path").UseCollation("NOCASE");
            b.Property<string>("NormalizedPath").IsRequired().HasColumnType("TEXT").HasColumnName("normalized_path").UseCollation("NOCASE");
            b.HasKey("Id").HasName("pk_path");
            b.ToTable("path", (string)null);
        });
        // Seed history from the shared Utilities namespace. EF Core creates the Guid key on the
        // client when an entry is added. The (SeedKey, AppliedAtUtc) index lets entries for one
        // key be read in time order.
        modelBuilder.Entity("Seldalia.Utilities.Database.DbSeedHistoryEntry", b =>
        {
            b.Property<Guid>("Id").ValueGeneratedOnAdd().HasColumnType("TEXT").HasColumnName("id").UseCollation("NOCASE");
            b.Property<DateTime>("AppliedAtUtc").HasColumnType("TEXT").HasColumnName("applied_at_utc");
            b.Property<string>("HashValue").HasColumnType("TEXT").HasColumnName("hash_value").UseCollation("NOCASE");
            b.Property<string>("SeedKey").IsRequired().HasColumnType("TEXT").HasColumnName("seed_key").UseCollation("NOCASE").HasMaxLength(200);
            b.HasKey("Id").HasName("pk___seed_history");
            b.HasIndex("SeedKey", "AppliedAtUtc").HasDatabaseName("ix___seed_history_seed_key_applied_at_utc");
            b.ToTable("__SeedHistory", (string)null);
        });
        // Invoice subtype stored in spv_message. Its required columns are required only on invoice
        // rows. The buyer and seller hash indexes are declared here but are created on the shared
        // spv_message table.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocInvoice", b =>
        {
            b.HasBaseType("Seldalia.InspectorApi.Data.DbSpvMessage");
            b.Property<string>("BuyerHash").IsRequired().HasColumnType("TEXT").HasColumnName("buyer_hash").UseCollation("NOCASE");
            b.Property<string>("DocumentCurrencyCode").IsRequired().HasMaxLength(10).HasColumnType("TEXT").HasColumnName("document_currency_code").UseCollation("NOCASE");
            b.Property<string>("DocumentId").IsRequired().HasMaxLength(250).HasColumnType("TEXT").HasColumnName("document_id").UseCollation("NOCASE");
            // The totals are SQLite REAL, an 8-byte IEEE double, so amounts round-trip as double,
            // not decimal. IssueDate is a required date-only value, while DueDate and the VAT
            // sheet date may be null.
            b.Property<double>("DocumentTotal").HasColumnType("REAL").HasColumnName("document_total");
            b.Property<int>("DocumentType").HasColumnType("INTEGER").HasColumnName("document_type");
            b.Property<DateOnly?>("DueDate").HasColumnType("TEXT").HasColumnName("due_date");
            b.Property<int>("EmbeddedFilesCount").HasColumnType("INTEGER").HasColumnName("embedded_files_count");
            b.Property<DateOnly>("IssueDate").HasColumnType("TEXT").HasColumnName("issue_date");
            b.Property<int>("LineCount").HasColumnType("INTEGER").HasColumnName("line_count");
            b.Property<double>("LineTotal").HasColumnType("REAL").HasColumnName("line_total");
            b.Property<double>("PayableAmount").HasColumnType("REAL").HasColumnName("payable_amount");
            b.Property<double>("PrepaidAmount").HasColumnType("REAL").HasColumnName("prepaid_amount");
            b.Property<int>("ReplyCount").HasColumnType("INTEGER").HasColumnName("reply_count");
            b.Property<string>("SellerHash").IsRequired().HasColumnType("TEXT").HasColumnName("seller_hash").UseCollation("NOCASE");
            b.Property<double>("TaxTotal").HasColumnType("REAL").HasColumnName("tax_total");
            b.Property<DateOnly?>("VatSheetSelectionDate").HasColumnType("TEXT").HasColumnName("vat_sheet_selection_date");
            b.HasIndex("BuyerHash").HasDatabaseName("ix_spv_message_buyer_hash");
            b.HasIndex("SellerHash").HasDatabaseName("ix_spv_message_seller_hash");
            b.ToTable("spv_message", (string)null);
            // Sets the invoice discriminator value: rows with message_type 1 load as
            // DbSpvDocInvoice.
            b.HasDiscriminator().HasValue(1);
        });
        // Notice subtype with value 3. Its embedded upload id, uploader fiscal id and uploader key
        // are required, and the error summary is optional.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocNotice", b =>
        {
            b.HasBaseType("Seldalia.InspectorApi.Data.DbSpvMessage");
            b.Property<string>("EmbeddedUploadId").IsRequired().HasColumnType("TEXT").HasColumnName("embedded_upload_id").UseCollation("NOCASE");
            b.Property<string>("EmbeddedUploaderFiscalId").IsRequired().HasColumnType("TEXT").HasColumnName("embedded_uploader_fiscal_id").UseCollation("NOCASE");
            b.Property<string>("ErrorSummary").HasColumnType("TEXT").HasColumnName("error_summary").UseCollation("NOCASE");
            b.Property<string>("UploaderKey").IsRequired().HasColumnType("TEXT").HasColumnName("uploader_key").UseCollation("NOCASE");
            b.ToTable("spv_message", (string)null);
            b.HasDiscriminator().HasValue(3);
        });
        // Reply subtype with value 2, carrying a required body and the upload id it targets. The
        // values are assigned by these calls, not by the order of the blocks.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocReply", b =>
        {
            b.HasBaseType("Seldalia.InspectorApi.Data.DbSpvMessage");
            b.Property<string>("ReplyBody").IsRequired().HasColumnType("TEXT").HasColumnName("reply_body").UseCollation("NOCASE");
            b.Property<string>("TargetUploadId").IsRequired().HasColumnType("TEXT").HasColumnName("target_upload_id").UseCollation("NOCASE");
            b.ToTable("spv_message", (string)null);
            b.HasDiscriminator().HasValue(2);
        });
        // Mirrors the stored invoice, with three differences: embedded files are a required JSON
        // string column, there is no ReplyCount, and no buyer or seller index or relationship is
        // declared. Discriminator values 1 to 3 match the spv_message hierarchy.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingInvoice", b =>
        {
            b.HasBaseType("Seldalia.InspectorApi.Data.DbStagingMessage");
            b.Property<string>("BuyerHash").IsRequired().HasColumnType("TEXT").HasColumnName("buyer_hash").UseCollation("NOCASE");
            b.Property<string>("DocumentCurrencyCode").IsRequired().HasMaxLength(10).HasColumnType("TEXT").HasColumnName("document_currency_code").UseCollation("NOCASE");
            b.Property<string>("DocumentId").IsRequired().HasMaxLength(250).HasColumnType("TEXT").HasColumnName("document_id").UseCollation("NOCASE");
            b.Property<double>("DocumentTotal").HasColumnType("REAL").HasColumnName("document_total");
            b.Property<int>("DocumentType").HasColumnType("INTEGER").HasColumnName("document_type");
            b.Property<DateOnly?>("DueDate").HasColumnType("TEXT").HasColumnName("due_date");
            b.Property<int>("EmbeddedFilesCount").HasColumnType("INTEGER").HasColumnName("embedded_files_count");
            b.Property<string>("EmbeddedFilesJson").IsRequired().HasColumnType("TEXT").HasColumnName("embedded_files_json").UseCollation("NOCASE");
            b.Property<DateOnly>("IssueDate").HasColumnType("TEXT").HasColumnName("issue_date");
            b.Property<int>("LineCount").HasColumnType("INTEGER").HasColumnName("line_count");
            b.Property<double>("LineTotal").HasColumnType("REAL").HasColumnName("line_total");
            b.Property<double>("PayableAmount").HasColumnType("REAL").HasColumnName("payable_amount");
            b.Property<double>("PrepaidAmount").HasColumnType("REAL").HasColumnName("prepaid_amount");
            b.Property<string>("SellerHash").IsRequired().HasColumnType("TEXT").HasColumnName("seller_hash").UseCollation("NOCASE");
            b.Property<double>("TaxTotal").HasColumnType("REAL").HasColumnName("tax_total");
            b.Property<DateOnly?>("VatSheetSelectionDate").HasColumnType("TEXT").HasColumnName("vat_sheet_selection_date");
            b.ToTable("staging_message");
            b.HasDiscriminator().HasValue(1);
        });
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingNotice", b =>
        {
            b.HasBaseType("Seldalia.InspectorApi.Data.DbStagingMessage");
            b.Property<string>("EmbeddedUploadId").IsRequired().HasColumnType("TEXT").HasColumnName("embedded_upload_id").UseCollation("NOCASE");
            b.Property<string>("EmbeddedUploaderFiscalId").IsRequired().HasColumnType("TEXT").HasColumnName("embedded_uploader_fiscal_id").UseCollation("NOCASE");
            b.Property<string>("ErrorSummary").HasColumnType("TEXT").HasColumnName("error_summary").UseCollation("NOCASE");
            b.Property<string>("UploaderKey").IsRequired().HasColumnType("TEXT").HasColumnName("uploader_key").UseCollation("NOCASE");
            b.ToTable("staging_message");
            b.HasDiscriminator().HasValue(3);
        });
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingReply", b =>
        {
            b.HasBaseType("Seldalia.InspectorApi.Data.DbStagingMessage");
            b.Property<string>("ReplyBody").IsRequired().HasColumnType("TEXT").HasColumnName("reply_body").UseCollation("NOCASE");
            b.Property<string>("TargetUploadId").IsRequired().HasColumnType("TEXT").HasColumnName("target_upload_id").UseCollation("NOCASE");
            b.ToTable("staging_message");
            b.HasDiscriminator().HasValue(2);
        });
        // Relationships are set in blocks of their own after every entity type has been declared.
        // Both links here are required and cascade, so deleting a job or a tracked file also
        // deletes its import_job_file rows.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobFile", b =>
        {
            b.HasOne("Seldalia.InspectorApi.Data.DbImportJob", "ImportJob").WithMany().HasForeignKey("ImportJobId").HasConstraintName("fk_import_job_file_import_job_import_job_id").OnDelete(DeleteBehavior.Cascade).IsRequired();
            // Unlike the job side, which has no inverse, this link exposes its collection on the
            // tracked file as TrackingGroupFiles.
            b.HasOne("Seldalia.InspectorApi.Data.DbTrackedFile", "TrackedFile").WithMany("TrackingGroupFiles").HasForeignKey("TrackedFileId").HasConstraintName("fk_import_job_file_tracked_file_tracked_file_id").OnDelete(DeleteBehavior.Cascade).IsRequired();
            b.Navigation("ImportJob");
            b.Navigation("TrackedFile");
        });
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbImportJobMessage", b =>
        {
            b.HasOne("Seldalia.InspectorApi.Data.DbImportJob", "ImportJob").WithMany().HasForeignKey("ImportJobId").HasConstraintName("fk_import_job_message_import_job_import_job_id").OnDelete(DeleteBehavior.Cascade).IsRequired();
            // The foreign key targets the hierarchy root, so deleting any message row, whatever
            // its subtype, cascades to its join rows here.
            b.HasOne("Seldalia.InspectorApi.Data.DbSpvMessage", "Message").WithMany().HasForeignKey("MessageId").HasConstraintName("fk_import_job_message_spv_message_message_id").OnDelete(DeleteBehavior.Cascade).IsRequired();
            b.Navigation("ImportJob");
            b.Navigation("Message");
        });
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbStagingFileDiff", b =>
        {
            // Both links are optional and set no delete behavior, so EF Core's default for
            // optional relationships applies instead of cascade. Deleting a master or staging file
            // does not delete the diff rows that reference it.
            b.HasOne("Seldalia.InspectorApi.Data.DbTrackedFile", "MasterFile").WithMany().HasForeignKey("MasterFileId").HasConstraintName("fk_staging_file_diff_tracked_file_master_file_id");
            b.HasOne("Seldalia.InspectorApi.Data.DbStagingFile", "StagingFile").WithMany().HasForeignKey("StagingFileId").HasConstraintName("fk_staging_file_diff_staging_file_staging_file_id");
            b.Navigation("MasterFile");
            b.Navigation("StagingFile");
        });
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbSpvDocInvoice", b =>
        {
            // Buyer and seller are both required and cascade. For example, deleting party variant
            // H deletes every invoice where H is the buyer or the seller, and, through the link
            // above, those invoices' import_job_message rows.
            b.HasOne("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", "Buyer").WithMany("BuyerInvoices").HasForeignKey("BuyerHash").HasConstraintName("fk_spv_message_registry_party_variant_buyer_hash").OnDelete(DeleteBehavior.Cascade).IsRequired();
            b.HasOne("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", "Seller").WithMany("SellerInvoices").HasForeignKey("SellerHash").HasConstraintName("fk_spv_message_registry_party_variant_seller_hash").OnDelete(DeleteBehavior.Cascade).IsRequired();
            // Embedded files are an owned collection with no table of their own. They are
            // serialized into one JSON column of each invoice row in spv_message.
            b.OwnsMany("Seldalia.InspectorApi.Services.InvoiceEmbeddedFile", "EmbeddedFiles", b1 =>
            {
                b1.Property<long>("DbSpvDocInvoiceId").HasColumnType("INTEGER");
                // The owned items have no key of their own. EF Core identifies each one by the
                // owner's id plus this ordinal, its position in the JSON array, which is why the
                // composite key below combines them.
                b1.Property<int>("__synthesizedOrdinal").ValueGeneratedOnAddOrUpdate().HasColumnType("INTEGER");
                b1.Property<string>("FileName").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b1.Property<string>("Key").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b1.Property<string>("MimeType").IsRequired().HasColumnType("TEXT").UseCollation("NOCASE");
                b1.Property<int>("Size").HasColumnType("INTEGER");
                b1.HasKey("DbSpvDocInvoiceId", "__synthesizedOrdinal");
                b1.ToTable("spv_message");
                // Names the JSON column embedded_files. The properties inside it are JSON fields
                // rather than columns, which is why they have no column names.
                b1.ToJson("embedded_files");
                b1.WithOwner().HasForeignKey("DbSpvDocInvoiceId").HasConstraintName("fk_spv_message_spv_message_db_spv_doc_invoice_id");
            });
            b.Navigation("Buyer");
            b.Navigation("EmbeddedFiles");
            b.Navigation("Seller");
        });
        // Completes the inverse side of the buyer and seller links, so a party variant exposes the
        // invoices that name it in each role.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbRegistryPartyVariant", b =>
        {
            b.Navigation("BuyerInvoices");
            b.Navigation("SellerInvoices");
        });
        // Inverse of the TrackedFile link on import_job_file, giving each tracked file its
        // collection of job-file rows.
        modelBuilder.Entity("Seldalia.InspectorApi.Data.DbTrackedFile", b =>
        {
            b.Navigation("TrackingGroupFiles");
        });
    }
}
}
