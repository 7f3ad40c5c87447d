/*
 * Registers the server's own sign-in services with Autofac. UserCache and PasswordHasher are
 * single instances shared by the whole container, so cached users outlive every request. The other
 * types get one instance per lifetime scope, shared by everything resolved in that scope.
 */
using Autofac;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Links;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.Users.Caching;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// Registers the parts of the server's own sign-in: users, their cache, passwords, roles and the
/// current user's context.
/// </summary>
public class ManicTimeAuthenticationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<UserCache>().SingleInstance();
        builder.RegisterType<PasswordHasher>().SingleInstance();
        // Resolvable both as UserDao and as each interface it implements, such as IUserDatabase,
        // which DatabaseSetup and PrimaryTeamUpdater resolve.
        builder.RegisterType<UserDao>().AsSelf().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<ServerRoleDatabase>().InstancePerLifetimeScope();
        builder.RegisterType<DatabaseUnitOfWorkFactory>().As<IDatabaseUnitOfWorkFactory>().InstancePerLifetimeScope();
        builder.RegisterType<UserContextAccessor>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<Uris>().As<IUris>().InstancePerLifetimeScope();
    }
}
