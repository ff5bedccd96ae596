/*
 * Gives Entity Framework Core access to the members, plans and payments tables, stored in a SQLite
 * file at AppPaths.DatabasePath.
 */
using GymManagement.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace GymManagement.Data.Context;

/// <summary>
/// The SQLite database in the data folder (AppPaths.DatabasePath).
/// </summary>
public class GymDbContext : DbContext
{
    public DbSet<Member> Members => Set<Member>();

    public DbSet<Plan> Plans => Set<Plan>();

    public DbSet<Payment> Payments => Set<Payment>();

    /// <summary>
    /// The path is read each time a context is configured, so every new context uses
    /// AppPaths.DatabasePath as it stands at that moment.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlite($"Data Source={AppPaths.DatabasePath}");
}
