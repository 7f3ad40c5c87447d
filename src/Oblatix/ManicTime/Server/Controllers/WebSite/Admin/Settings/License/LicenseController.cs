/*
 * Serves the admin license settings under ui-api/license. A GET returns the stored license for
 * display, the check action validates a typed name and key without saving, and a POST stores a new
 * license or switches to trial. Each action first tests the caller's token for the GetLicenseKey
 * operation. The two read actions return null or the Null result when that test fails, while the
 * POST relies on AssertAuthorized instead.
 */
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.ManicTime.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController
    : Controller
{
    private readonly ILicenseInfoSource _licenseDataProvider;
    private readonly LicenseLoader _licenseReader;
    private readonly LicenseSettingsUpdater _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    /// <summary>
    /// The license source, loader and updater are resolved here, so each must be registered or
    /// construction fails.
    /// </summary>
    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _licenseDataProvider = serviceProvider.GetRequiredService<ILicenseInfoSource>();
        _licenseReader = serviceProvider.GetRequiredService<LicenseLoader>();
        _licenseWriter = serviceProvider.GetRequiredService<LicenseSettingsUpdater>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [Authorize]
    [HttpGet]
    public LicenseViewModel? Get()
    {
        // Without the permission the response body is null, not an error status.
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.GetLicenseKey) == false)
            return null;

        var licenseKeys = _licenseReader.Load();
        if (licenseKeys == null)
            return null;

        // A trial legacy key yields only the seat count from the client key; name, key and
        // expiration stay null.
        if (licenseKeys.LegacyKey.Edition == LicenseEdition.Trial)
        {
            return new LicenseViewModel
            {
                LicenseType = "trial",
                Quantity = licenseKeys.ClientLicenseKey.Seats
            };
        }

        // For a full license the holder email goes in the LicenseKey field and the client key
        // edition in LicenseKeyHash; the expiration date becomes a DateTime at midnight, and a
        // null date stays null.
        return new LicenseViewModel
        {
            LicenseType = "license",
            LicenseName = licenseKeys.LegacyKey.HolderName,
            LicenseKey = licenseKeys.LegacyKey.HolderEmail,
            FreeUpgradeExpirationDate = licenseKeys.ClientLicenseKey.ExpiresOn?.ToDateTime(TimeOnly.MinValue),
            Quantity = licenseKeys.ClientLicenseKey.Seats,
            LicenseKeyHash = licenseKeys.ClientLicenseKey.Edition
        };
    }

    [Authorize]
    [HttpGet, Route("check")]
    public LicenseCheckResult Check(string licenseName, string licenseKey)
    {
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.GetLicenseKey) == false)
            return LicenseCheckResult.Null;

        try
        {
            // Input is trimmed before lookup, and a null name or key passes through as null.
            var clientLicenseKey = _licenseDataProvider.GetClientLicenseKey(licenseName?.Trim(), licenseKey?.Trim());

            if (clientLicenseKey == null)
                return LicenseCheckResult.InvalidLicenseKey;

            // A key that resolves but is a trial is reported as Expired rather than accepted.
            if (clientLicenseKey.IsTrial)
                return LicenseCheckResult.Expired;

            return new LicenseCheckResult(
                null,
                clientLicenseKey.ExpiresOn?.ToDateTime(TimeOnly.MinValue),
                clientLicenseKey.Seats);
        }
        catch (SHA1EncryptionNotSupportedException)
        {
            // This exception from the lookup maps to its own preset result, while any other
            // exception still propagates.
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    [Authorize]
    [HttpPost]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.GetLicenseKey);

        LicenseKey licenseKeys;
        // Only the two known type strings lead to a save; any other value, including null, returns
        // without writing anything.
        switch (viewModel.LicenseType)
        {
            case "license":
                licenseKeys = LicenseKey.Create(viewModel.LicenseName, viewModel.LicenseKey);
                break;

            case "trial":
                // Switching to trial stores the empty key.
                licenseKeys = LicenseKey.Empty;
                break;

            default:
                return;
        }

        await _licenseWriter.UpdateLicenseAsync(licenseKeys, cancellationToken);
    }
}
