/*
 * Abstract query base that requires TEntity to be a class implementing IEntity<TEntityId>; it adds
 * no members.
 */
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Dtos.Queries;

public abstract class GetQuery<TEntity, TEntityId> : GetQuery<TEntity>, IGetQuery<TEntity, TEntityId>
    where TEntity : class, IEntity<TEntityId>
{
    /// <summary>
    /// Protected, so only subclasses can construct it.
    /// </summary>
    protected GetQuery()
    {
    }
}
