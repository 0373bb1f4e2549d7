/*
 * Deletes soft-deletable entities in two ways and inherits no base repository. DeleteAsync and
 * DeleteRangeAsync stamp entities through Delete and mark them Modified, so the row is kept.
 * RemoveAsync and RemoveRangeAsync mark entities Deleted, so the row is dropped. None of these
 * reach the database until SaveChangesAsync runs on the same XDbContext.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class DRepository<TEntity, TEntityId> : IDRepository<TEntity, TEntityId>
    where TEntity : class, IDeletableEntity<TEntityId>
{
    protected XDbContext XDbContext;

    public DRepository(XDbContext xDbContext)
    {
        XDbContext = xDbContext;
    }

    public virtual Task DeleteAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Delete runs only when DeletedAt has no value, so repeating a soft delete does not call
        // Delete again.
        if (!t.DeletedAt.HasValue)
            t.Delete();

        XDbContext.Set<TEntity>().Update(t);

        return Task.CompletedTask;
    }

    public virtual Task DeleteRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        foreach (var t in ts)
            if (!t.DeletedAt.HasValue)
                t.Delete();

        XDbContext.Set<TEntity>().UpdateRange(ts);

        return Task.CompletedTask;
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

    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    #endregion
}
