/*
 * Adds update operations to the create repository: Update and UpdateRange mark entities as
 * modified in the shared context, and nothing reaches the database until a SaveChangesAsync call.
 */
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

/// <summary>
/// A base implementation CRURepository of <see cref="TEntity"/>.
/// </summary>
/// <typeparam name="TEntity">The type of entities.</typeparam>
public class CRURepository<TEntity>(XDbContext xDbContext) : CRRepository<TEntity>(xDbContext), ICRURepository<TEntity>
    where TEntity : class, IEntity
{
    /// <inheritdoc/>
    public virtual Task UpdateAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // EF Core's Update marks the entity Modified, so every property is written on save, not
        // just the changed ones.
        XDbContext.Set<TEntity>().Update(t);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task UpdateRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().UpdateRange(ts);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each explicit SaveChangesAsync below serves callers holding that one interface and saves the
    /// same context.
    /// </summary>
    Task<int> ICRURepository<TEntity>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> ICRepository<TEntity>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> IURepository<TEntity>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }
}
