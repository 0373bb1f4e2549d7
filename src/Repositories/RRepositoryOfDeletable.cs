/*
 * Reads soft-deletable entities by key or by page, extending RRepository. FindEvenIfDeletedAsync
 * looks up one entity by its primary key. GetAllAsync returns one page of entities ordered by Id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

public class RRepositoryOfDeletable<TEntity, TEntityId>
    : RRepository<TEntity, TEntityId>, IRRepositoryOfDeletable<TEntity, TEntityId>
    where TEntity : class, IDeletableEntity<TEntityId>
{
    public RRepositoryOfDeletable(XDbContext xDbContext) : base(xDbContext)
    {
    }

    public virtual async Task<TEntity> FindEvenIfDeletedAsync(TEntityId id,
        CancellationToken cancellationToken = default)
    {
        return await XDbContext.Set<TEntity>()
            .FindAsync(new object[] { id }, cancellationToken).ConfigureAwait(false);
    }

    public virtual async Task<TEntity[]> GetAllAsync(int offset, int limit = 25,
        CancellationToken cancellationToken = default)
    {
        // Sorting by Id before paging gives every page the same fixed order. For example, offset
        // 50 with the default limit passes 50 and 25 to GetSkippedAsync over the Id-sorted query.
        return await XDbContext.Set<TEntity>()
            .OrderBy(x => x.Id)
            .GetSkippedAsync(offset, limit, cancellationToken).ConfigureAwait(false);
    }
}
