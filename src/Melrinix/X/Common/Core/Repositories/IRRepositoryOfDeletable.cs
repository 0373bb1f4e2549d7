using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Core.Repositories;

/// <summary>
/// Reads soft-deletable entities keyed by <typeparamref name="TEntityId"/>.
/// </summary>
public interface IRRepositoryOfDeletable<TEntity, TEntityId> : IRRepository<TEntity, TEntityId>
    where TEntity : class, IDeletableEntity<TEntityId>
{
}
