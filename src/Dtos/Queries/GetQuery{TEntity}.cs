using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Dtos.Queries
{
    /// <summary>
    /// database query object to get filtered query from database 
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public abstract class GetQuery<TEntity> : Core.DTOs.Queries.GetQuery<TEntity>
        where TEntity : class, IEntity
    {
        /// <summary>
        /// if you wish to filter your entities with DbContext
        /// </summary>
        /// <param name="queryable"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public virtual IQueryable<TEntity> GetFiltered(IQueryable<TEntity> queryable, XDbContext dbContext)
            => GetFiltered(queryable);
    }
}
