/*
 * Supplies a WebCat API key based on the loaded license. It returns null when no license context
 * loads or the license has expired. It returns the document-based signature when the API key
 * status has its default value, and otherwise the Base64 MD5 digest of the stored key's UTF-8
 * bytes.
 */
using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

internal class DocumentHashApiKeyProvider : IWebCatApiKeyProvider
{
    private readonly LicenseLoader _licenseLoader;
    private readonly DocumentSignatureProvider _documentSignatureProvider;
    private readonly HashAlgorithm _hasher = MD5.Create();

    public DocumentHashApiKeyProvider(IServiceProvider serviceProvider)
    {
        _licenseLoader = serviceProvider.GetRequiredService<LicenseLoader>();
        _documentSignatureProvider = serviceProvider.GetRequiredService<DocumentSignatureProvider>();
    }

    public async Task<string?> GetApiKeyAsync()
    {
        var context = _licenseLoader.Load();
        if (context == null || context.License.IsExpired)
            return null;

        // A default status falls back to the signature, which can itself be null.
        if (context.ApiKey.Status == default)
            return await _documentSignatureProvider.GetSignatureAsync();

        return Convert.ToBase64String(_hasher.ComputeHash(Encoding.UTF8.GetBytes(context.ApiKey.Key)));
    }
}
