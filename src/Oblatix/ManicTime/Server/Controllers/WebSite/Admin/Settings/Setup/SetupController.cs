using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

using System.DirectoryServices.AccountManagement;
using ClientSettings.Dto;
using ContextType = System.DirectoryServices.AccountManagement.ContextType;
using Environment = System.Environment;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Users;

[Route("ui-api/setup")]
public class SetupController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<SetupController> _logger;

    public SetupController(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings globalAppSettings, IUserDatabase userDatabase, ILogger<SetupController> logger)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
        _logger = logger;
    }

    [Authorize]
    [HttpGet]
    [Route("")]
    public DeploymentFileDto? Get()
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ViewSettings);

        var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent();
        LicenseSettingsWriter.Write(deploymentContent, true);

        return deploymentContent;
    }

    [Authorize]
    [HttpGet]
    [Route("checkUser")]
    public async Task<object?> CheckUser(
        string clientUsername, 
        string clientPassword, 
        bool updateClientPassword, 
        CancellationToken cancellationToken)
    {
        // A null or empty user name is rejected before any lookup.
        if (string.IsNullOrEmpty(clientUsername))
            return ClientValidStatus.Invalid;

        try
        {
            var appSettings = _globalAppSettings.GetSnapshot();
            if (appSettings.AuthenticationType() == "ManicTime")
            {
                // The key is lowercased, so "Tracker" and "tracker" find the same ManicTime user.
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()), cancellationToken);
                if (users.Length == 0)
                    return ClientValidStatus.Invalid;

                // A user counts as Locked when every matching record has a lock secret. If more
                // than one unlocked record matches, SingleOrDefault throws, and the catch below
                // turns that into Invalid.
                var user = users.SingleOrDefault(a => a.LockSecret == null);
                return user == null ? ClientValidStatus.Locked : ClientValidStatus.Valid;
            }

            // "CORP\tracker" splits into two parts, "CORP" and "tracker". A name with no
            // backslash, or with two, gives one or three parts and is Invalid.
            var logOnAs = clientUsername.Split('\\');

#pragma warning disable CA1416
            if (logOnAs.Length != 2)
                return ClientValidStatus.Invalid;

            // Unless a new password is being supplied, the password saved in the deployment
            // settings is validated instead of the one sent. That password is null when there is
            // no server section.
            if (!updateClientPassword)
            {
                var deploymentFileContent = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                LicenseSettingsWriter.Write(deploymentFileContent, false);
                clientPassword = deploymentFileContent?.Server?.Password;
            }

            return CheckWindowsUser(logOnAs[0], logOnAs[1], clientPassword) ? ClientValidStatus.Valid : ClientValidStatus.Invalid;
#pragma warning restore CA1416
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }

    [Authorize]
    [HttpPost]
    [Route("")]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ViewSettings);

        Response.ContentType = MediaTypes.ApplicationJson;
        Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");

        // A missing deployment or server section is created empty, so the exported file always has
        // a server block.
        var deployment = _globalAppSettings.GetSnapshot().GetDeploymentContent() ?? new DeploymentFileDto();
        var serverSettings = deployment.Server ??= new ClientSettingsServerDto();

        if (serverSettings.Url == null)
            serverSettings.Url = $"{Request.Scheme}://{Request.Host}";

        deployment._override = "forbid";

        // Null values are omitted and names are camel-cased, so unset options do not appear in the
        // file.
        return Json(deployment, new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        });
    }

    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string domain, string userName, string? password)
    {
        // A domain equal to this machine's name, ignoring case, is checked against local accounts.
        // Any other domain is checked against that domain.
        var contextType = domain.EqualsIgnoringCase(Environment.MachineName) ? ContextType.Machine : ContextType.Domain;
        try
        {
            using var pc = new PrincipalContext(contextType, domain);
            return pc.ValidateCredentials(userName, password);
        }
        catch (Exception ex)
        {
            // Any failure to reach the context or validate counts as invalid credentials.
            _logger.LogError(ex, "Error checking Windows user {user}", userName);
            return false;
        }
    }
}
