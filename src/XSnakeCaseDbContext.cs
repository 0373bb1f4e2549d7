/*
 * Abstract EF Core context that runs its parent's configuration, then switches the model to
 * snake_case names for tables, columns and keys.
 */
using Microsoft.EntityFrameworkCore;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter
{
    public abstract class XSnakeCaseDbContext : XDbContext
    {
        #region -- Constructors --

        protected XSnakeCaseDbContext() : base() { }

        protected XSnakeCaseDbContext(DbContextOptions options) : base(options) { }

        #endregion -- Constructors --

        #region -- Initialization model builder --

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Calling the base first keeps whatever options it sets, and the naming convention is
            // then added on top of them.
            base.OnConfiguring(optionsBuilder);

            optionsBuilder.UseSnakeCaseNamingConvention();
        }

        #endregion -- Initialization model builder --
    }
}
