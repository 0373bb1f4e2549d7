using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.DTOs.Queries;

/// <summary>
/// A query object that filters, sorts and pages a queryable of <typeparamref name="TEntity"/>.
/// </summary>
public interface IGetQuery<TEntity> where TEntity : class, IEntity
{
    IQueryable<TEntity> GetFiltered(IQueryable<TEntity> queryable);

    IQueryable<TEntity> GetSorted(IQueryable<TEntity> queryable);

    IQueryable<TEntity> GetSkipped(IQueryable<TEntity> queryable);
}

/// <summary>
/// A query object over entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface IGetQuery<TEntity, TEntityId> : IGetQuery<TEntity>
    where TEntity : class, IEntity<TEntityId>
{
}
