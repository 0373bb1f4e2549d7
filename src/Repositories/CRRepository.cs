/*
 * Adds create operations on top of RRepository: entities are handed to the context's change
 * tracker and stay pending until SaveChangesAsync writes every tracked change in one call, so a
 * caller adds first and saves after.
 */
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

/// <summary>
/// A base implementation CRRepository of <see cref="TEntity"/>.
/// </summary>
/// <typeparam name="TEntity">The type of entities.</typeparam>
public class CRRepository<TEntity>(XDbContext xDbContext) : RRepository<TEntity>(xDbContext), ICRRepository<TEntity> where TEntity : class, IEntity
{
    /// <inheritdoc/>
    public virtual async Task AddAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // EF Core's AddAsync only starts tracking the entity as Added; no row exists until changes
        // are saved.
        await XDbContext.Set<TEntity>().AddAsync(t, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public virtual async Task AddRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        await XDbContext.Set<TEntity>().AddRangeAsync(ts, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }
}
