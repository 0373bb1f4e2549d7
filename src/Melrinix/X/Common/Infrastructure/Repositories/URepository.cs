using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.EFCoreAdapter;

namespace Melrinix.X.Common.Infrastructure.Repositories;

/// <summary>
/// A base implementation of <see cref="Core.Repositories.IURepository{TEntity}"/>.
/// </summary>
/// <typeparam name="TEntity">The type of entities that inherit from <see cref="IEntity"/>.</typeparam>
public class URepository<TEntity>(XDbContext xDbContext) : IURepository<TEntity> where TEntity : class, IEntity
{
    /// <summary>
    /// Reference to the <see cref="XDbContext"/> instance.
    /// </summary>
    protected readonly XDbContext XDbContext = xDbContext;

    /// <inheritdoc/>
    public virtual Task UpdateAsync(TEntity t, CancellationToken cancellationToken = default)
    {
        // Update marks the whole entity graph as Modified, so every column is written on save;
        // reads are untracked by default, so this attaches an entity loaded elsewhere.
        XDbContext.Set<TEntity>().Update(t);

        // Nothing reaches the database here; the change only persists when SaveChangesAsync runs.
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task UpdateRangeAsync(IEnumerable<TEntity> ts, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<TEntity>().UpdateRange(ts);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // Returns the number of rows the database reported as written.
        return XDbContext.SaveChangesAsync(cancellationToken);
    }
}
