using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// The server's SQLite database in the data directory.
/// </summary>
public class ServerDbContext(DbContextOptions<ServerDbContext> options) : DbContext(options)
{
    public DbSet<ServerUser> Users => Set<ServerUser>();
    public DbSet<ServerRoleMember> ServerRoleMembers => Set<ServerRoleMember>();
    public DbSet<DocumentMetadata> Documents => Set<DocumentMetadata>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ServerUser>(user =>
        {
            user.HasKey(u => u.UserId);
            user.HasIndex(u => new { u.UserType, u.UserKey }).IsUnique();
        });
        modelBuilder.Entity<DocumentMetadata>().ToTable("Documents").HasKey(document => document.DocumentId);
        modelBuilder.Entity<ServerRoleMember>().HasKey(member => new { member.ResourceKey, member.ServerRoleId, member.UserId });
    }
}
