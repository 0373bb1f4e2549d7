/*
 * Abstract EF Core context that adds the snake_case naming convention to its options builder each
 * time the context is configured.
 */
using Microsoft.EntityFrameworkCore;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter
{
    public abstract class SnakeCaseDbContext : DbContext
    {
        protected SnakeCaseDbContext() : base() { }

        protected SnakeCaseDbContext(DbContextOptions options)
            : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);
            // Runs whether or not options came through the constructor.
            optionsBuilder.UseSnakeCaseNamingConvention();
        }
    }
}
