using Autofac;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// Registers the parts of the server's own sign-in, among them the store of its data-protection
/// keys.
/// </summary>
public class ManicTimeAuthenticationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<XmlElementRepository>().SingleInstance();
    }
}
