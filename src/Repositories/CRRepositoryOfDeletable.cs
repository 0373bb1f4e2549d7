/*
 * Adds soft-deletable entities to an EF Core context, on top of the reads inherited from
 * RRepositoryOfDeletable. AddAsync and AddRangeAsync only put entities in the Added state, so
 * SaveChangesAsync must follow to insert them. That save flushes every pending change tracked by
 * the shared XDbContext, including changes made through other repositories on it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class CRRepositoryOfDeletable<TEntity, TEntityId>
    : RRepositoryOfDeletable<TEntity, TEntityId>, ICRRepository<TEntity, TEntityId>
    where TEntity : class, IDeletableEntity<TEntityId>
{
    public CRRepositoryOfDeletable(XDbContext xDbContext) : base(xDbContext)
    {
    }

    public virtual async Task AddAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        await XDbContext.Set<TEntity>().AddAsync(t, cancellationToken).ConfigureAwait(false);
    }

    public virtual async Task AddRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        // An empty sequence adds nothing, so a later save inserts no rows because of this call.
        await XDbContext.Set<TEntity>().AddRangeAsync(ts, cancellationToken).ConfigureAwait(false);
    }

    #region ISaveChangesAsync Support

    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    #endregion
}
