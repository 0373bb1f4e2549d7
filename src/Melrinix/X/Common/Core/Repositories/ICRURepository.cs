using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Creates, reads and updates entities of type <typeparamref name="TEntity"/>.
/// </summary>
public interface ICRURepository<TEntity> : ICRRepository<TEntity>, IURepository<TEntity>
    where TEntity : class, IEntity
{
    new Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Creates, reads and updates entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface ICRURepository<TEntity, TEntityId>
    : ICRRepository<TEntity, TEntityId>, IURepository<TEntity, TEntityId>
    where TEntity : class, IEntity<TEntityId>
{
    new Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
