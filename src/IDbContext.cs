/*
 * Extends IDataAccessor with Entity Framework Core access: the database facade, id-typed queries
 * over entity sets, and an untyped set accessor.
 */
using System.Linq;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Infrastructure.Data;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter
{
    public interface IDbContext : IDataAccessor
    {
        DatabaseFacade Database { get; }
        /// <summary>
        /// Neither type argument can be inferred because there are no parameters, so callers must
        /// name both the entity and its id type.
        /// </summary>
        DbSetDataQuery<TEntity, TEntityId> GetDbSetDataQuery<TEntity, TEntityId>()
            where TEntity : class, IEntity<TEntityId>;

        IQueryable<TEntity> GetQueryable<TEntity, TEntityId>()
            where TEntity : class, IEntity<TEntityId>;

        /// <summary>
        /// Only requires a class, so it also serves types that do not implement IEntity.
        /// </summary>
        DbSet<TEntity> Set<TEntity>() where TEntity : class;
    }
}
