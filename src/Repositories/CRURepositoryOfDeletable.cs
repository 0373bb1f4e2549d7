/*
 * Adds update tracking to the create-and-read repository for soft-deletable entities. UpdateAsync
 * and UpdateRangeAsync mark entities Modified without touching the database. Each repository
 * interface gets its own explicit SaveChangesAsync, and all of them save the same shared
 * XDbContext. Whichever interface a caller holds, every pending add or update is written.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class CRURepositoryOfDeletable<TEntity, TEntityId>
    : CRRepositoryOfDeletable<TEntity, TEntityId>, ICRURepository<TEntity, TEntityId>
    where TEntity : class, IDeletableEntity<TEntityId>
{
    public CRURepositoryOfDeletable(XDbContext xDbContext) : base(xDbContext)
    {
    }

    public virtual Task UpdateAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Update marks the entity Modified, attaching it first if the context is not yet tracking
        // it, so its properties are written on the next save.
        XDbContext.Set<TEntity>().Update(t);

        return Task.CompletedTask;
    }

    public virtual Task UpdateRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().UpdateRange(ts);

        return Task.CompletedTask;
    }

    #region ISaveChangesAsync Support

    Task<int> ICRepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> ICRRepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> ICRURepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    Task<int> IURepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    #endregion
}
