/*
 * Update tracking for any IEntity, built on the add and read operations of CRRepository.
 * UpdateAsync and UpdateRangeAsync only set entities to Modified and return a completed task. The
 * explicit SaveChangesAsync implementations all forward to the one shared XDbContext, so saving
 * through any interface persists every change pending on that context.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class CRURepository<TEntity, TEntityId>
    : CRRepository<TEntity, TEntityId>, ICRURepository<TEntity, TEntityId>
    where TEntity : class, IEntity<TEntityId>
{
    public CRURepository(XDbContext xDbContext) : base(xDbContext)
    {
    }

    public virtual Task UpdateAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().Update(t);

        return Task.CompletedTask;
    }

    public virtual Task UpdateRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        // With an empty sequence nothing is marked, and a later save writes nothing because of
        // this call.
        XDbContext.Set<TEntity>().UpdateRange(ts);

        return Task.CompletedTask;
    }

    #region ISaveChangesAsync Support

    Task<int> ICRURepository<TEntity, TEntityId>.SaveChangesAsync(CancellationToken cancellationToken)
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

    #endregion
}
