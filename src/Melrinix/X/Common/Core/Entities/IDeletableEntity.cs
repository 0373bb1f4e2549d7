namespace Melrinix.X.Common.Core.Entities;

/// <summary>
/// An entity that is soft-deleted: its row stays and <see cref="DeletedAt"/> tells when it was
/// deleted.
/// </summary>
public interface IDeletableEntity : IEntity
{
    DateTime? DeletedAt { get; }

    /// <summary>
    /// Marks the entity as deleted.
    /// </summary>
    void Delete();
}

/// <summary>
/// A soft-deletable entity identified by a key of type <typeparamref name="TId"/>.
/// </summary>
public interface IDeletableEntity<TId> : IEntity<TId>, IDeletableEntity
{
}
