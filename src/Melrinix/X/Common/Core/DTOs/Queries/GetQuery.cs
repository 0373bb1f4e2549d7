using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.DTOs.Queries;

/// <summary>
/// A base query object: it neither filters nor sorts until overridden, and pages by
/// <see cref="Offset"/> and <see cref="Limit"/>.
/// </summary>
public abstract class GetQuery<TEntity> : IGetQuery<TEntity> where TEntity : class, IEntity
{
    public int Offset { get; set; }

    public int Limit { get; set; } = 25;

    public virtual IQueryable<TEntity> GetFiltered(IQueryable<TEntity> queryable) => queryable;

    public virtual IQueryable<TEntity> GetSorted(IQueryable<TEntity> queryable) => queryable;

    public virtual IQueryable<TEntity> GetSkipped(IQueryable<TEntity> queryable)
        => queryable.Skip(Offset).Take(Limit);
}

/// <summary>
/// A base query object for any entity type; it does not filter until overridden.
/// </summary>
public abstract class GetQuery
{
    public virtual IQueryable<TEntity> GetFiltered<TEntity>(IQueryable<TEntity> queryable)
        where TEntity : class, IEntity
        => queryable;
}
