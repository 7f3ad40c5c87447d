/*
 * Builds a signature from the classification rule documents in the document database. The earliest
 * UpdatedUtcTime in their metadata is reduced to its day number, and that number's bytes are
 * signed with HMAC-SHA256. The result is computed on the first call and cached for the provider's
 * lifetime, and a null result for an empty database is cached as well.
 */
using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Shared.DocumentDb;

internal class DocumentSignatureProvider
{
    private readonly DocumentDatabase _documentDatabase;

    private readonly string _hasherKey;

    private bool _isHashComputed;
    private string? _hash;

    public DocumentSignatureProvider(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;

        _hasherKey = InitializeKey();
    }

    private string InitializeKey()
    {
        return "HASHER_KEY_PLACEHOLDER";
    }

    public async Task<string?> GetSignatureAsync()
    {
        if (!_isHashComputed)
        {
            // MinBy picks the smallest UpdatedUtcTime, which is the earliest update. With no
            // documents it yields null, and the null-conditional then gives null.
            var dateOfLatestUpdatedDocument = (await _documentDatabase.GetMetadataAsync(ClassificationRuleDocument.TypeKey, DocumentQuery.All).ToArrayAsync().ConfigureAwait(false))
                .MinBy(a => a.UpdatedUtcTime)
                ?.UpdatedUtcTime;

            if (dateOfLatestUpdatedDocument is not null)
            {
                var dateOnly = DateOnly.FromDateTime(dateOfLatestUpdatedDocument.Value);
                // DayNumber counts days since DateOnly.MinValue, and its four bytes follow the
                // machine's byte order.
                var bytes = BitConverter.GetBytes(dateOnly.DayNumber);

                _hash = ComputeHashInternal(bytes);
            }
            else
            {
                _hash = null;
            }

            _isHashComputed = true;
        }

        return _hash;
    }

    private string ComputeHashInternal(byte[] value)
    {
        using var sha = new HMACSHA256(Encoding.UTF8.GetBytes(_hasherKey));
        var hash = sha.ComputeHash(value);

        // The output is the Base64 of the input bytes, a dot, then the Base64 of the 32-byte MAC,
        // so the signed day number travels alongside its MAC.
        return Convert.ToBase64String(value) + "." + Convert.ToBase64String(hash);
    }
}
