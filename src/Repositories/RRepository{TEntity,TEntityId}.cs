/*
 * Adds primary-key lookup to the read repository for entities with a typed identifier.
 */
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories
{
    public class RRepository<TEntity, TEntityId>
        : RRepository<TEntity>, IRRepository<TEntity, TEntityId>
        where TEntity : class, IEntity<TEntityId>
    {
        public RRepository(XDbContext xDbContext) : base(xDbContext) { }

        /// <summary>
        /// DbSet.FindAsync returns an already tracked entity without a database query; the id forms
        /// a one-element key array.
        /// </summary>
        public virtual ValueTask<TEntity?> FindAsync(
            TEntityId id,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().FindAsync([id], cancellationToken);
    }
}
