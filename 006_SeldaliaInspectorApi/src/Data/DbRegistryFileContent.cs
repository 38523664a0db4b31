using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;

namespace Seldalia.InspectorApi.Data;

/// <summary>
/// Content rows are keyed by Hash, so identical contents are stored only once.
/// </summary>
[Table("registry_file_content")]
public class DbRegistryFileContent
{
	public required string Hash { get; set; }
	public required byte[] Content { get; set; }

	/// <summary>
	/// Content length before compression.
	/// </summary>
	/// <remarks>
	/// Used in tandem with <see cref="StoreLength"/> to calculate a compression ratio.
	/// </remarks>
	public long RawLength { get; set; }

	/// <summary>
	/// Content length after (possibly) compression. 
	/// </summary>
	/// <remarks>
	/// Used in tandem with <see cref="RawLength"/> to calculate a compression ratio.
	/// </remarks>
	public long StoreLength { get; set; }

	public required StorageFormat StorageFormat { get; set; }
	/// <summary>
	/// Content is kept in the form given by StorageFormat. This returns the bytes decoded back to
	/// their raw form.
	/// </summary>
	public byte[] ReadRaw() => FileHelpers.GetRawBytes(Content, StorageFormat);

	public string? ReferenceFileName { get; set; }
	public DateTime? ReferenceLastModified { get; set; }
}

public class RegistryFileContentSpec : IEntitySpec<DbRegistryFileContent>
{
	public void Build(EntityTypeBuilder<DbRegistryFileContent> entity)
	{
		// Hash is both the key and a separate index. The key index alone already covers lookups by
		// hash.
		entity.HasKey(x => x.Hash);
		entity.HasIndex(x => x.Hash);
	}
}
