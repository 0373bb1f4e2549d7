using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Reads entities of type <typeparamref name="TEntity"/>.
/// </summary>
public interface IRRepository<TEntity> where TEntity : class, IEntity
{
}

/// <summary>
/// Reads entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface IRRepository<TEntity, TEntityId> : IRRepository<TEntity>
    where TEntity : class, IEntity<TEntityId>
{
}
