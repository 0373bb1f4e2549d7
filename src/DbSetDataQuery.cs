/*
 * Wraps an EF Core DbSet, or a queryable plus change-tracking delegates, behind IDataQuery: reads
 * run as LINQ over _queryable and writes call the stored delegates. The first constructor binds
 * every delegate to one DbSet and keeps that set in _dbSet; the second takes the parts separately
 * and leaves _dbSet null. The async reads check _dbSet and fall back to EF Core's async extensions
 * on _queryable when it is null. Writes only change tracking state; no method here saves changes.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Infrastructure.Data;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter;

public class DbSetDataQuery<TEntity, TEntityId> : IDataQuery<TEntity, TEntityId>
where TEntity : class, IEntity<TEntityId>
{
    /// <summary>
    /// Source of every sync read, and of the async reads when _dbSet is null.
    /// </summary>
    private readonly IQueryable<TEntity> _queryable;
    private readonly Func<TEntity, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>> _add;
    private readonly Action<IEnumerable<TEntity>> _addRange;
    private readonly Func<TEntity, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>> _update;
    private readonly Action<IEnumerable<TEntity>> _updateRange;
    private readonly Func<TEntity, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>> _remove;
    private readonly Action<IEnumerable<TEntity>> _removeRange;
    private readonly Func<TEntity, CancellationToken, ValueTask<Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>>> _addAsync;
    /// <summary>
    /// Stays null under the second constructor, which is how the async read methods choose their
    /// branch.
    /// </summary>
    private readonly DbSet<TEntity> _dbSet;

    /// <summary>
    /// Each delegate is a method group on the same dbSet, so writes and reads all target one set
    /// and its context.
    /// </summary>
    public DbSetDataQuery(DbSet<TEntity> dbSet)
    {
        _dbSet = dbSet;
        _queryable = dbSet.AsQueryable();
        _add = dbSet.Add;
        _addRange = dbSet.AddRange;
        _update = dbSet.Update;
        _updateRange = dbSet.UpdateRange;
        _remove = dbSet.Remove;
        _removeRange = dbSet.RemoveRange;
        _addAsync = dbSet.AddAsync;
    }

    /// <summary>
    /// With a queryable whose provider is not EF Core's async provider, the async read methods here
    /// throw, because EF Core's async extensions need that provider.
    /// </summary>
    public DbSetDataQuery(IQueryable<TEntity> queryable,
        Func<TEntity, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>> add,
        Action<IEnumerable<TEntity>> addRange,
        Func<TEntity, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>> update,
        Action<IEnumerable<TEntity>> updateRange,
        Func<TEntity, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>> remove,
        Action<IEnumerable<TEntity>> removeRange,
        Func<TEntity, CancellationToken, ValueTask<Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity>>> addAsync)
    {
        _queryable = queryable;
        _add = add;
        _addRange = addRange;
        _update = update;
        _updateRange = updateRange;
        _remove = remove;
        _removeRange = removeRange;
        _addAsync = addAsync;
    }


    public virtual IQueryable<TEntity> OrderByDescending(
        Expression<Func<TEntity, object>> orderBy)
    {
        return _queryable.OrderByDescending(orderBy);
    }

    public virtual IQueryable<TEntity> OrderBy(Expression<Func<TEntity, object>> orderBy)
    {
        return _queryable.OrderBy(orderBy);
    }

    /// <summary>
    /// These explicit implementations are reachable only through an IDataQuery reference, and they
    /// drop the returned EntityEntry.
    /// </summary>
    void IDataQuery<TEntity, TEntityId>.Add(TEntity t)
    {
        _add(t);
    }

    void IDataQuery<TEntity, TEntityId>.Remove(TEntity t)
    {
        _remove(t);
    }

    void IDataQuery<TEntity, TEntityId>.Update(TEntity t)
    {
        _update(t);
    }

    public virtual int Count()
    {
        return _queryable.Count();
    }

    public virtual IQueryable<TEntity> Where(Expression<Func<TEntity, bool>> predicate)
    {
        return _queryable.Where(predicate);
    }

    /// <summary>
    /// Always queries the source, so unlike DbSet.Find it does not return a tracked entity that has
    /// not been saved; no match gives null.
    /// </summary>
    public virtual TEntity Find(TEntityId id)
    {
        return _queryable.Where(x => x.Id.Equals(id)).FirstOrDefault();
    }

    public virtual TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate)
    {
        return _queryable.Where(predicate).FirstOrDefault();
    }

    /// <summary>
    /// Returns null for no match, and throws InvalidOperationException when two or more entities
    /// match.
    /// </summary>
    public virtual TEntity SingleOrDefault(Expression<Func<TEntity, bool>> predicate)
    {
        return _queryable.Where(predicate).SingleOrDefault();
    }

    public virtual void AddRange(IEnumerable<TEntity> ts)
    {
        _addRange(ts);
    }

    public virtual void UpdateRange(IEnumerable<TEntity> ts)
    {
        _updateRange(ts);
    }

    public virtual void RemoveRange(IEnumerable<TEntity> ts)
    {
        _removeRange(ts);
    }

    /// <summary>
    /// Translated to Any, so the query can stop at the first match instead of counting.
    /// </summary>
    public virtual bool Exists(Expression<Func<TEntity, bool>> predicate)
    {
        return _queryable.Any(predicate);
    }

    public virtual IQueryable<TEntity> AsQueryable() => _queryable;


    /// <summary>
    /// Passes the default token, so the add cannot be cancelled; the EntityEntry is discarded.
    /// </summary>
    public virtual async Task AddAsync(TEntity t)
    {
        _ = await _addAsync(t, default).ConfigureAwait(false);
    }

    public virtual async Task AddRangeAsync(IEnumerable<TEntity> ts)
    {
        // Adds the items one after another, as the context allows only one operation at a time.
        // An empty sequence completes at once.
        foreach (TEntity t in ts)
            await AddAsync(t).ConfigureAwait(false);
    }

    /// <summary>
    /// Update only sets tracking state synchronously, so the work is done before the completed task
    /// returns.
    /// </summary>
    public virtual Task UpdateAsync(TEntity t)
    {
        _update(t);
        return Task.CompletedTask;
    }

    public virtual Task UpdateRangeAsync(IEnumerable<TEntity> ts)
    {
        _updateRange(ts);
        return Task.CompletedTask;
    }

    public virtual Task RemoveAsync(TEntity t)
    {
        _remove(t);
        return Task.CompletedTask;
    }

    public virtual Task RemoveRangeAsync(IEnumerable<TEntity> ts)
    {
        _removeRange(ts);
        return Task.CompletedTask;
    }

    /// <summary>
    /// DbSet.FindAsync first looks in the change tracker, so it can return an added but unsaved
    /// entity, which the fallback query on _queryable cannot.
    /// </summary>
    public virtual async Task<TEntity> FindAsync(TEntityId id)
    {
        return _dbSet is null
            ? await _queryable.Where(x => x.Id.Equals(id)).FirstOrDefaultAsync().ConfigureAwait(false)
            : await _dbSet.FindAsync(id).ConfigureAwait(false);
    }

    /// <summary>
    /// A DbSet is itself queryable, so both branches run the same predicate; only the source
    /// differs.
    /// </summary>
    public virtual async Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
    {
        return _dbSet is null
            ? await _queryable.FirstOrDefaultAsync(predicate).ConfigureAwait(false)
            : await _dbSet.FirstOrDefaultAsync(predicate).ConfigureAwait(false);
    }

    /// <summary>
    /// As in the sync version, more than one match throws rather than returning null.
    /// </summary>
    public virtual async Task<TEntity> SingleOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
    {
        return _dbSet is null
            ? await _queryable.SingleOrDefaultAsync(predicate).ConfigureAwait(false)
            : await _dbSet.SingleOrDefaultAsync(predicate).ConfigureAwait(false);
    }

    /// <summary>
    /// Counts every entity in the source, with no filter.
    /// </summary>
    public virtual async Task<int> CountAsync()
    {
        return _dbSet is null
           ? await _queryable.CountAsync().ConfigureAwait(false)
           : await _dbSet.CountAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Like Exists, asks only whether a match exists, via Any.
    /// </summary>
    public virtual async Task<bool> ExistsAsync(Expression<Func<TEntity, bool>> predicate)
    {
        return _dbSet is null
           ? await _queryable.AnyAsync(predicate).ConfigureAwait(false)
           : await _dbSet.AnyAsync(predicate).ConfigureAwait(false);
    }

}
