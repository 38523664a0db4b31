/*
 * Gives DbStagingSignature a composite primary key of Hash plus CorrelationId, so the same Hash
 * can appear under different correlations.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.InspectorApi.Data;

public class StagingSignatureSpec : IEntitySpec<DbStagingSignature>
{
    public void Build(EntityTypeBuilder<DbStagingSignature> entity)
    {
        entity.HasKey(x => new { x.Hash, x.CorrelationId });
    }
}
