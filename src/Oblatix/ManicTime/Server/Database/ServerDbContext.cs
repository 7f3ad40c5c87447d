/*
 * Maps the server's entities onto its database with Entity Framework Core. Each DbSet property
 * calls Set<T>() on every access instead of holding a set. OnModelCreating sets the keys, unique
 * indexes, relations and owned types. Configured entities whose key names don't follow convention
 * would break without it. Entities not configured here, such as AnnualLeave, Leave, LeaveType,
 * Notification and TagCombinationList, rely on the convention that a property named Id is the key.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database.ContextModel;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Teams;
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
    public DbSet<TimelineContext> Timelines => Set<TimelineContext>();
    public DbSet<UserTimelineContext> UserTimelines => Set<UserTimelineContext>();
    public DbSet<TagContext> Tags => Set<TagContext>();
    public DbSet<WorkTimeSettingsContext> UserSpecificWorkTimeSettings => Set<WorkTimeSettingsContext>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<TeamMember> TeamMembers => Set<TeamMember>();
    public DbSet<AnnualLeave> AnnualLeaves => Set<AnnualLeave>();
    public DbSet<Leave> Leaves => Set<Leave>();
    public DbSet<LeaveType> LeaveTypes => Set<LeaveType>();
    public DbSet<Notification> Notifications => Set<Notification>();
    public DbSet<TagCombinationList> TagCombinationLists => Set<TagCombinationList>();
    public DbSet<Assignment> Assignments => Set<Assignment>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ServerUser>(user =>
        {
            user.HasKey(u => u.UserId);
            // Unique on the pair, so one UserKey may exist under different user types, such as
            // "ManicTime" and "Windows", but only once within a type. DatabaseSetup's lookup by
            // type and key relies on this.
            user.HasIndex(u => new { u.UserType, u.UserKey }).IsUnique();
        });
        modelBuilder.Entity<DocumentMetadata>().ToTable("Documents").HasKey(document => document.DocumentId);
        modelBuilder.Entity<TimelineContext>(timeline =>
        {
            timeline.HasKey(t => t.TimelineId);
            // A timeline key finds at most one timeline; saving a second timeline with the same
            // key fails.
            timeline.HasIndex(t => t.TimelineKey).IsUnique();
        });
        modelBuilder.Entity<UserTimelineContext>(userTimeline =>
        {
            userTimeline.HasKey(u => u.UserTimelineId);
            // A foreign key without navigation properties: each row must point at an existing
            // timeline, yet neither class holds a reference to the other.
            userTimeline.HasOne<TimelineContext>().WithMany().HasForeignKey(u => u.TimelineId);
        });
        modelBuilder.Entity<TagContext>(tag =>
        {
            tag.HasKey(t => t.TagId);
            tag.HasOne<TimelineContext>().WithMany().HasForeignKey(t => t.TimelineId);
        });
        modelBuilder.Entity<SessionVersionContext>().HasKey(version => version.SessionVersionId);
        modelBuilder.Entity<WorkTimeSettingsContext>(settings =>
        {
            settings.HasKey(s => s.WorkTimeSettingsId);
            // TimeSpan and its Start and End are owned types: they are stored in the work-time
            // settings row's own columns, not in tables of their own, and they load with that row.
            settings.OwnsOne(s => s.TimeSpan, timeSpan =>
            {
                timeSpan.OwnsOne(t => t.Start);
                timeSpan.OwnsOne(t => t.End);
            });
        });
        modelBuilder.Entity<Team>(team =>
        {
            team.HasKey(t => t.TeamId);
            // Members is left out of the mapping, so it is neither stored nor loaded with a team;
            // TeamMember rows are a separate set.
            team.Ignore(t => t.Members);
        });
        modelBuilder.Entity<TeamMember>().HasKey(member => member.TeamMemberId);
        // Composite key: a user holds a given role on a resource at most once, but may hold
        // several roles, or one role on several resources.
        modelBuilder.Entity<ServerRoleMember>().HasKey(member => new { member.ResourceKey, member.ServerRoleId, member.UserId });
    }
}
