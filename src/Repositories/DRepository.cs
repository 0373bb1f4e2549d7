/*
 * Provides soft and hard deletion on its own, without the create or update repositories: soft
 * deletes update the entity through the DbSet directly, while removals mark rows for deletion.
 * Changes stay pending until SaveChangesAsync.
 */
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

/// <summary>
/// A base implementation DRepository of <see cref="TEntity"/>.
/// </summary>
/// <typeparam name="TEntity">The type of entities.</typeparam>
public class DRepository<TEntity>(XDbContext xDbContext) : IDRepository<TEntity>
    where TEntity : class, IDeletableEntity
{
    /// <summary>
    /// Reference to the <see cref="XDbContext"/> instance.
    /// </summary>
    protected XDbContext XDbContext = xDbContext;

    /// <inheritdoc/>
    public virtual Task DeleteAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Delete() runs only when DeletedAt is unset, so deleting twice does not call it again.
        if (t.DeletedAt is null) t.Delete();

        // Calls DbSet.Update directly rather than a virtual method, so a subclass overrides
        // DeleteAsync itself to change how soft deletes are stored.
        XDbContext.Set<TEntity>().Update(t);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task DeleteRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        // ts is enumerated twice, here and by UpdateRange, so it should return the same instances
        // each time.
        foreach (TEntity t in ts)
        {
            if (t.DeletedAt is null) t.Delete();
        }

        XDbContext.Set<TEntity>().UpdateRange(ts);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task RemoveAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().Remove(t);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task RemoveRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().RemoveRange(ts);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }
}
