using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Creates, reads, updates and deletes entities of type <typeparamref name="TEntity"/>.
/// </summary>
public interface ICRUDRepository<TEntity> : ICRURepository<TEntity>, IDRepository<TEntity>
    where TEntity : class, IDeletableEntity
{
    new Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Creates, reads, updates and deletes entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface ICRUDRepository<TEntity, TEntityId>
    : ICRURepository<TEntity, TEntityId>, IDRepository<TEntity, TEntityId>
    where TEntity : class, IDeletableEntity<TEntityId>
{
    new Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
