/*
 * Reads the WebCat API key from the global app settings under automaticCategoryAssignment.apiKey
 * and caches it. A settings change only marks the cache stale. The next GetApiKeyAsync then
 * rereads the snapshot, logs if the value differs from the cached one, and clears the flag.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

public class CloudWebCatApiKeyProvider : IWebCatApiKeyProvider, IDisposable
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ILogger<CloudWebCatApiKeyProvider> _logger;

    private readonly IDisposable _appSettingsSubscription;

    private string? _apiKey;
    /// <summary>
    /// Guards _apiKey and _refreshApiKey between the settings callback and the callers.
    /// </summary>
    private readonly object _syncRoot = new();
    /// <summary>
    /// Starts as true so that the first call always reads the settings.
    /// </summary>
    private bool _refreshApiKey = true;

    public CloudWebCatApiKeyProvider(GlobalAppSettings appSettings, ILogger<CloudWebCatApiKeyProvider> logger)
    {
        _appSettings  = appSettings;
        _logger = logger;
        _appSettingsSubscription = _appSettings.Subscribe(OnAppSettingsChanged);
    }
    
    public Task<string?> GetApiKeyAsync()
    {
        lock (_syncRoot)
        {
            if (_refreshApiKey)
            {
                var oldApiKey = _apiKey;
                _apiKey = _appSettings.GetSnapshot().Get<string>("automaticCategoryAssignment.apiKey");
                if (_apiKey != oldApiKey)
                    _logger.LogInformation(_apiKey == string.Empty ? "WebCat API key is not set" : "WebCat API key has been set");

                _refreshApiKey = false;
            }

            return Task.FromResult(_apiKey);
        }
    }

    public void Dispose()
    {
        _appSettingsSubscription.Dispose();
    }

    private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot a)
    {
        lock (_syncRoot)
        {
            _refreshApiKey = true;
        }
    }
}
