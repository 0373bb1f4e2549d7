/*
 * Full create, read, update and delete repository for soft-deletable entities. DeleteAsync and
 * DeleteRangeAsync soft-delete: they stamp entities through Delete and pass them to the inherited
 * UpdateAsync and UpdateRangeAsync, so each row stays and is written back as modified. RemoveAsync
 * and RemoveRangeAsync instead mark entities for a hard delete. All four only change tracking
 * state; rows change when a SaveChangesAsync overload runs on the shared XDbContext.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class CRUDRepository<TEntity, TEntityId>
    : CRURepositoryOfDeletable<TEntity, TEntityId>, ICRUDRepository<TEntity, TEntityId>
    where TEntity : class, IDeletableEntity<TEntityId>
{
    public CRUDRepository(XDbContext xDbContext) : base(xDbContext)
    {
    }

    public virtual async Task DeleteAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Delete is skipped when DeletedAt is already set. Calling DeleteAsync again on the same
        // entity therefore keeps the first deletion instead of running Delete a second time.
        if (!t.DeletedAt.HasValue)
            t.Delete();

        // UpdateAsync is virtual, so a subclass that overrides it also changes how soft deletes
        // are tracked.
        await UpdateAsync(t, cancellationToken).ConfigureAwait(false);
    }

    public virtual async Task DeleteRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        foreach (var t in ts)
            if (!t.DeletedAt.HasValue)
                t.Delete();

        await UpdateRangeAsync(ts, cancellationToken).ConfigureAwait(false);
    }

    public virtual Task RemoveAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().Remove(t);

        return Task.CompletedTask;
    }

    public virtual Task RemoveRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().RemoveRange(ts);

        return Task.CompletedTask;
    }

    #region ISaveChangesAsync Support

    Task<int> ICRUDRepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> ICRepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> IURepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> IDRepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    #endregion
}
