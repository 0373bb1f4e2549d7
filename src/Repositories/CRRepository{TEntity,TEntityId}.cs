/*
 * Adds any IEntity to an EF Core context, layered on the reads from RRepository. AddAsync and
 * AddRangeAsync only mark entities as Added and insert nothing themselves. SaveChangesAsync then
 * writes them, along with everything else pending on the shared XDbContext.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class CRRepository<TEntity, TEntityId>
    : RRepository<TEntity, TEntityId>, ICRRepository<TEntity, TEntityId>
    where TEntity : class, IEntity<TEntityId>
{
    public CRRepository(XDbContext xDbContext) : base(xDbContext)
    {
    }

    public virtual async Task AddAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Awaiting only finishes tracking the entity; the row is inserted later, when
        // SaveChangesAsync runs.
        await XDbContext.Set<TEntity>().AddAsync(t, cancellationToken).ConfigureAwait(false);
    }

    public virtual async Task AddRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        await XDbContext.Set<TEntity>().AddRangeAsync(ts, cancellationToken).ConfigureAwait(false);
    }

    #region ISaveChangesAsync Support

    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return XDbContext.SaveChangesAsync(cancellationToken);
    }

    #endregion
}
