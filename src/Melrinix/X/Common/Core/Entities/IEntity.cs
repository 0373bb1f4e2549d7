namespace Melrinix.X.Common.Core.Entities;

/// <summary>
/// Marks a class as an entity that repositories and data queries can work with.
/// </summary>
public interface IEntity
{
}

/// <summary>
/// An entity identified by a key of type <typeparamref name="TId"/>.
/// </summary>
public interface IEntity<TId> : IEntity
{
    TId Id { get; }
}
