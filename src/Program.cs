using Autofac;
using Autofac.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.ActiveDirectory;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

var builder = WebApplication.CreateBuilder(args);

// The root container holds only what the data-protection key store needs; the web host runs in a
// child scope of it, so both share one GlobalAppSettings.
var rootBuilder = new ContainerBuilder();
rootBuilder.RegisterInstance<IConfiguration>(builder.Configuration);
rootBuilder.RegisterInstance(LoggerFactory.Create(logging => logging.AddConsole())).As<ILoggerFactory>();
rootBuilder.RegisterType<GlobalAppSettings>().SingleInstance();
rootBuilder.Register(context => context.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
rootBuilder.RegisterModule<ManicTimeAuthenticationModule>();
await using var container = rootBuilder.Build();

builder.Host.UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(container));
builder.Host.ConfigureContainer<AutofacChildLifetimeScopeConfigurationAdapter>(adapter => adapter.Add(containerBuilder =>
{
    containerBuilder.RegisterActiveDirectory();
}));

builder.Services.AddDataProtection(container);
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddApplicationInsightsTelemetry();
builder.Services.Configure<AppInsightsSamplingSettings>(builder.Configuration.GetSection("AppInsightsSampling"));
builder.Services.AddHostedService<StartupServicesHostedService>();

var app = builder.Build();

if (app.Configuration["DataProtection:Key"] is { } key)
    AesCryptoHelper.SetKey(SymbolDecoder.DecodeBytes(key));
if (app.Configuration["DataProtection:Iv"] is { } iv)
    AesCryptoHelper.SetIv(SymbolDecoder.DecodeBytes(iv));

app.ConfigureAppInsights();
app.MapControllers();

app.Run();

public partial class Program;
