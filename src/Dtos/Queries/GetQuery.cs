/*
 * Adds to the core query object a generic filter overload that also receives the database context.
 */
using System.Linq;

using Melrinix.X.Common.Core.Entities;


namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Dtos.Queries
{
    public abstract class GetQuery : Core.DTOs.Queries.GetQuery
    {
        public virtual IQueryable<TEntity> GetFiltered<TEntity>(IQueryable<TEntity> queryable, XDbContext dbContext)
            where TEntity : class, IEntity
        {
            // By default the context is unused.
            return GetFiltered(queryable);
        }
    }
}
