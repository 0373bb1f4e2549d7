using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Infrastructure.Data;

/// <summary>
/// Gives access to the data of each entity type through a data query.
/// </summary>
public interface IDataAccessor
{
    IDataQuery<T, U> GetDataQuery<T, U>() where T : class, IEntity<U>;
}
