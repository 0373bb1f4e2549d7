using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Updates entities of type <typeparamref name="TEntity"/>.
/// </summary>
public interface IURepository<TEntity> where TEntity : class, IEntity
{
    /// <summary>
    /// Marks the entity as modified; it is written on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task UpdateAsync(TEntity t, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks the entities as modified; they are written on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task UpdateRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes the pending changes and returns the number of rows written.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Updates entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface IURepository<TEntity, TEntityId> where TEntity : class, IEntity<TEntityId>
{
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
