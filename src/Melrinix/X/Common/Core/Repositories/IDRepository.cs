using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Deletes entities of type <typeparamref name="TEntity"/>, softly or for good.
/// </summary>
public interface IDRepository<TEntity> where TEntity : class, IDeletableEntity
{
    /// <summary>
    /// Soft-deletes the entity; it is written on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task DeleteAsync(TEntity t, CancellationToken cancellationToken = default);

    /// <summary>
    /// Soft-deletes the entities; they are written on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task DeleteRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the entity; its row is deleted on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task RemoveAsync(TEntity t, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the entities; their rows are deleted on <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task RemoveRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes the pending changes and returns the number of rows written.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Deletes entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface IDRepository<TEntity, TEntityId> where TEntity : class, IDeletableEntity<TEntityId>
{
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
