/*
 * Builds and runs the web server. A root Autofac container holds the configuration, the logger
 * factory, the single GlobalAppSettings, its snapshot and the XmlElementRepository. The host's own
 * container is a child lifetime scope of that root, so every service registered in the host
 * resolves the same settings instance. While the child is being configured, the root snapshot is
 * read once to choose the WebCat API key provider. After the host is built, the cipher keys are
 * set from configuration and the database is set up. Requests then pass through a handler that
 * maps security exceptions to 403, then authentication, the ROPCG and user-context middlewares,
 * authorization and the controllers.
 */
using System.Reactive.Subjects;
using System.Security;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ActiveDirectory;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Authentication;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.UiHandlers.App.Services.Administration;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;

var builder = WebApplication.CreateBuilder(args);

// The root container holds only what the data-protection key store needs; the web host runs in a
// child scope of it, so both share one GlobalAppSettings.
var rootBuilder = new ContainerBuilder();
rootBuilder.RegisterInstance<IConfiguration>(builder.Configuration);
// ExternallyOwned keeps the container from disposing the shared application logger factory when
// the container is disposed.
rootBuilder.RegisterInstance(ApplicationLog.LoggerFactory).As<ILoggerFactory>().ExternallyOwned();
rootBuilder.RegisterType<GlobalAppSettings>().SingleInstance();
// The snapshot has no SingleInstance, so Autofac's default of one instance per dependency applies.
// Each resolution calls GetSnapshot again and sees the values committed up to that moment;
// GlobalAppSettingsTests relies on this after a commit.
rootBuilder.Register(context => context.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
rootBuilder.RegisterType<XmlElementRepository>().SingleInstance();
// The await using disposes the root container only after app.Run returns, so it outlives the host
// that depends on it.
await using var container = rootBuilder.Build();

// The host's service provider is a child scope of the root container, so the services registered
// above are visible to every host service.
builder.Host.UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(container));
builder.Host.ConfigureContainer<AutofacChildLifetimeScopeConfigurationAdapter>(adapter => adapter.Add(containerBuilder =>
{
    containerBuilder.RegisterModule<ManicTimeAuthenticationModule>();
    containerBuilder.RegisterModule<UpdaterModule>();
    containerBuilder.RegisterModule<MyTimelinesModule>();
    containerBuilder.RegisterActiveDirectory();
    containerBuilder.RegisterPrimaryTeams();
    // One Subject is registered as both observer and observable, and SingleInstance makes
    // publishers and subscribers of TeamSaved share that one instance; with per-scope instances
    // they would never meet.
    containerBuilder.RegisterType<Subject<TeamSaved>>().As<IObservable<TeamSaved>>().As<IObserver<TeamSaved>>().SingleInstance();
    containerBuilder.RegisterType<ServerTagTimelineService>().InstancePerLifetimeScope();
    containerBuilder.RegisterType<TagImportService>().InstancePerLifetimeScope();
    containerBuilder.RegisterType<TimelineLockService>().SingleInstance();

    // This source finds no licence for any holder or key, so licence checks report no licence (see
    // LicenseTests).
    containerBuilder.RegisterType<RefusingLicenseInfoSource>().As<ILicenseInfoSource>().SingleInstance();
    containerBuilder.RegisterType<DocumentDatabase>().InstancePerLifetimeScope();
    containerBuilder.RegisterType<DocumentSignatureProvider>().InstancePerLifetimeScope();
    containerBuilder.RegisterType<DocumentHashApiKeyProvider>().InstancePerLifetimeScope();
    containerBuilder.RegisterType<CloudWebCatApiKeyProvider>().SingleInstance();

    containerBuilder.RegisterType<UserService>().As<IUserService>().InstancePerLifetimeScope();
    containerBuilder.RegisterType<UserManagementService>().As<IUserManagementService>().InstancePerLifetimeScope();
    // Every closed IRequestHandler<,> in this assembly gets one instance per lifetime scope.
    containerBuilder.RegisterAssemblyTypes(typeof(Program).Assembly).AsClosedTypesOf(typeof(IRequestHandler<,>)).InstancePerLifetimeScope();
    containerBuilder.RegisterType<TokenGenerator>().SingleInstance();
    containerBuilder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
    containerBuilder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
    containerBuilder.RegisterInstance(TimeProvider.System);
    containerBuilder.RegisterType<TimelineService>().As<ITimelineService>().InstancePerLifetimeScope();
    containerBuilder.RegisterType<ScreenshotsDiagnosticsService>().InstancePerLifetimeScope();
    // Each listed type is registered as itself, with one instance per lifetime scope.
    foreach (var store in new[] { typeof(TeamDatabase), typeof(TransactionManager), typeof(LeaveService), typeof(LeaveTypeDatabase), typeof(AnnualLeaveDatabase),
                 typeof(NotificationService), typeof(TagCombinationListDatabase), typeof(AssignmentUpdaterFactory) })
        containerBuilder.RegisterType(store).InstancePerLifetimeScope();

    // The flag is read from the root container while the child is being built, so the provider is
    // fixed at startup. Both candidates are registered above, and the lambdas only forward to
    // them.
    if (container.Resolve<IGlobalAppSettingsSnapshot>().MultitenancyEnabled())
        containerBuilder.Register(context => context.Resolve<CloudWebCatApiKeyProvider>()).As<IWebCatApiKeyProvider>();
    else
        containerBuilder.Register(context => context.Resolve<DocumentHashApiKeyProvider>()).As<IWebCatApiKeyProvider>();
}));

// The root container is handed over so that the key store takes its settings and
// XmlElementRepository from there.
builder.Services.AddDataProtection(container);
// The SQLite file is server.db inside DataDir, and the path is read from a fresh snapshot each
// time a context is built.
builder.Services.AddDbContext<ServerDbContext>((services, options) =>
    options.UseSqlite($"Data Source={Path.Combine(services.GetRequiredService<IGlobalAppSettingsSnapshot>().DataDir(), "server.db")}"));
builder.Services.AddHttpContextAccessor();
builder.Services.Configure<RopcgOptions>(builder.Configuration.GetSection("Ropcg"));
// OAuth is the default scheme and is handled by RopcgAuthenticationHandler.
builder.Services.AddAuthentication(ServerAuthenticationSchemes.OAuth)
    .AddScheme<RopcgAuthenticationOptions, RopcgAuthenticationHandler>(ServerAuthenticationSchemes.OAuth, null);
builder.Services.AddAuthorization();
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddApplicationInsightsTelemetry();
builder.Services.Configure<AppInsightsSamplingSettings>(builder.Configuration.GetSection("AppInsightsSampling"));
builder.Services.AddHostedService<StartupServicesHostedService>();

var app = builder.Build();

// The cipher keys are set after the build but before the database setup and the first request. A
// missing entry leaves that cipher's key as it was.
if (app.Configuration["DataProtection:Key"] is { } key)
    AesCryptoHelper.SetKey(SymbolDecoder.DecodeBytes(key));
if (app.Configuration["DataProtection:Iv"] is { } iv)
    AesCryptoHelper.SetIv(SymbolDecoder.DecodeBytes(iv));
if (app.Configuration["TokenCipher:Key"] is { } tokenKey)
    TripleDesCipher.SetKey(SymbolDecoder.DecodeBytes(tokenKey));

await DatabaseSetup.SetupAsync(app.Services, app.Configuration);

app.ConfigureAppInsights();
// Registered first, so it wraps every later middleware. A SecurityException becomes 403 only while
// the response has not started; otherwise the when filter is false and the exception propagates.
app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (SecurityException) when (context.Response.HasStarted == false)
    {
        context.Response.StatusCode = StatusCodes.Status403Forbidden;
    }
});
app.UseAuthentication();
// These three run after UseAuthentication and before UseAuthorization, in this order.
app.UseMiddleware<RopcgResponseMiddleware>();
app.UseMiddleware<RopcgMiddleware>();
app.UseMiddleware<UserContextMiddleware>();
app.UseAuthorization();
app.MapControllers();

// Blocks until the host shuts down.
app.Run();

public partial class Program;
