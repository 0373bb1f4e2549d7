/*
 * Adds deletion to the create/update repository for entities that carry DeletedAt: soft deletes
 * mark an entity and save it as an update, while removals delete the row. Both wait in the shared
 * context until SaveChangesAsync runs.
 */
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;


namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

/// <summary>
/// A base implementation CRUDRepository of <see cref="TEntity"/>.
/// </summary>
/// <typeparam name="TEntity">The type of entities.</typeparam>
public class CRUDRepository<TEntity>(XDbContext xDbContext) : CRURepository<TEntity>(xDbContext), ICRUDRepository<TEntity>
    where TEntity : class, IDeletableEntity
{
    /// <inheritdoc/>
    public virtual async Task DeleteAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Delete() is skipped when DeletedAt is already set; the entity is still marked for update
        // either way.
        if (t.DeletedAt is null) t.Delete();

        // Uses the virtual UpdateAsync, so a subclass override of it also runs for soft deletes.
        await UpdateAsync(t, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public virtual async Task DeleteRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        // ts is enumerated here and again by UpdateRangeAsync: with three entities, one already
        // deleted, Delete() runs twice and all three are updated.
        foreach (TEntity t in ts)
        {
            if (t.DeletedAt is null) t.Delete();
        }

        await UpdateRangeAsync(ts, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public virtual Task RemoveAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Marks the entity Deleted, so saving removes its row instead of keeping it with DeletedAt
        // set.
        XDbContext.Set<TEntity>().Remove(t);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task RemoveRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().RemoveRange(ts);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Calls made through these interfaces reach these explicit methods, not an override of the
    /// public SaveChangesAsync.
    /// </summary>
    Task<int> ICRUDRepository<TEntity>.SaveChangesAsync(CancellationToken cancellationToken)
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

    Task<int> IDRepository<TEntity>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }
}
