/*
 * On hosts other than Windows, registers ASP.NET Core data protection so that its keys are kept as
 * unencrypted XML in an XmlElementRepository resolved from the Autofac container. On Windows it
 * registers nothing.
 */
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;

static class DataProtectionExtensions
{
    public static void AddDataProtection(this IServiceCollection serviceCollection, IContainer container)
    {
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        serviceCollection
            .AddDataProtection()
            .AddKeyManagementOptions(options =>
            {
                options.XmlEncryptor = new Microsoft.AspNetCore.DataProtection.XmlEncryption.NullXmlEncryptor();
                options.XmlRepository = container.Resolve<XmlElementRepository>();
            });
    }
}
