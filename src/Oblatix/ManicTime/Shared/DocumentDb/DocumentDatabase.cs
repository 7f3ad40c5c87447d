using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// The documents table, read by document type.
/// </summary>
public class DocumentDatabase(ServerDbContext database)
{
    public IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(string typeKey, DocumentQuery query)
    {
        return database.Documents.AsNoTracking().Where(document => document.TypeKey == typeKey).AsAsyncEnumerable();
    }
}

public class DocumentMetadata
{
    public int DocumentId { get; set; }
    public string TypeKey { get; set; } = "";
    public DateTime UpdatedUtcTime { get; set; }
}

/// <summary>
/// Which documents of a type are read; <see cref="All"/> reads every one.
/// </summary>
public record DocumentQuery
{
    public static readonly DocumentQuery All = new();
}

public static class ClassificationRuleDocument
{
    public const string TypeKey = "ClassificationRule";
}
