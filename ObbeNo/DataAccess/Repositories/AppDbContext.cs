using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories;

/// <summary>
/// The Entity Framework context of the portal's users: the ASP.NET Identity tables, with each
/// user's refresh tokens in a table of their own. The tables are created by the schema script
/// (see <see cref="DbManager.Postgre.ConfigurationDbManagerPostgre"/>), not by migrations.
/// </summary>
public class AppDbContext : IdentityDbContext<UserEntry, IdentityRole<Guid>, Guid>
{
    public AppDbContext(DbContextOptions<AppDbContext> options)
        : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        builder.Entity<UserEntry>().OwnsMany(u => u.RefreshTokens, token =>
        {
            token.ToTable("RefreshTokens");
            token.WithOwner().HasForeignKey("UserId");
            token.HasKey(t => t.Id);
        });
    }
}
