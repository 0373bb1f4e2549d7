using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Creates entities of type <typeparamref name="TEntity"/>.
/// </summary>
public interface ICRepository<TEntity> where TEntity : class, IEntity
{
    /// <summary>
    /// Adds the entity; it is written on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task AddAsync(TEntity t, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds the entities; they are written on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task AddRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes the pending changes and returns the number of rows written.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Creates entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface ICRepository<TEntity, TEntityId> where TEntity : class, IEntity<TEntityId>
{
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
