using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Infrastructure.Data;

/// <summary>
/// Changes the entities of one type; the changes are written when the data accessor saves.
/// </summary>
public interface IDataQuery<TEntity, TEntityId> where TEntity : class, IEntity<TEntityId>
{
    void Add(TEntity t);

    void Remove(TEntity t);

    void Update(TEntity t);
}
