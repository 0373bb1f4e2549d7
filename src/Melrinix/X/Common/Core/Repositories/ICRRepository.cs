using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Creates and reads entities of type <typeparamref name="TEntity"/>.
/// </summary>
public interface ICRRepository<TEntity> : IRRepository<TEntity>, ICRepository<TEntity>
    where TEntity : class, IEntity
{
}

/// <summary>
/// Creates and reads entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface ICRRepository<TEntity, TEntityId>
    : IRRepository<TEntity, TEntityId>, ICRepository<TEntity, TEntityId>
    where TEntity : class, IEntity<TEntityId>
{
    new Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
