/*
 * Stores a license key in the global client settings after checking it. For a registered edition,
 * the key's holder name and email must first match a license from the injected license source. The
 * key's formatted text is then wrapped in a licensing DTO and passed to LicenseSettingsWriter. It
 * is also stored under the DTO's type name in the global settings, through a scoped updater that
 * is committed at the end. UpdaterModule registers LicenseLoader and this updater as single
 * instances in Autofac.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Autofac;

internal class LicenseSettingsUpdater
{
    private readonly GlobalAppSettings mGlobalAppSettings;
    private readonly ILicenseInfoSource mLicenseService;

    public LicenseSettingsUpdater(GlobalAppSettings globalAppSettings, ILicenseInfoSource licenseService)
    {
        mGlobalAppSettings = globalAppSettings;
        mLicenseService = licenseService;
    }

    public async Task UpdateLicenseAsync(LicenseKey request, CancellationToken cancellationToken = default)
    {
        if (request.Edition is LicenseEdition.Registered)
        {
            var license = mLicenseService.TryFindLicense(request.HolderName, request.HolderEmail);
            // A registered key with no matching license throws here, before any settings are
            // written or changed.
            if (license == null)
                throw new InvalidOperationException("Client settings could not be found!");
        }

        var data = new ClientSettingsLicensingDto
        {
            License = request.Format()
        };
        LicenseSettingsWriter.Write(data);
        // The updater is disposed when the method exits, so changes persist only if CommitAsync
        // below is reached.
        using var updater = await mGlobalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        var clientSettings = updater.GetClientSettings();
        // The record "with" copy replaces only Global; every other part of the client settings is
        // carried over unchanged.
        updater.SetClientSettings(clientSettings with
        {
            Global = new DynamicSettings(clientSettings.Global)
                .Update(nameof(ClientSettingsLicensingDto), data)
                .Serialize()
        });
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}

public class UpdaterModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LicenseLoader>().SingleInstance();
        builder.RegisterType<LicenseSettingsUpdater>().SingleInstance();
    }
}
