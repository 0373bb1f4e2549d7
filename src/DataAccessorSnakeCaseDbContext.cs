using Microsoft.EntityFrameworkCore;

using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Infrastructure.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter;

/// <summary>
/// This db context will attempt to format all database table columns
/// with the snake_case format. I.e. PropertyName => property_name.
/// </summary>
public abstract partial class DataAccessorSnakeCaseDbContext
    : SnakeCaseDbContext,
    IDbContext,
    IDataAccessor
{
    /// <summary>
    /// Keyed by the full type name, so same-named entity types from different namespaces each get
    /// their own entry.
    /// </summary>
    private readonly Dictionary<string, object> _sets
        = new Dictionary<string, object>();

    protected DataAccessorSnakeCaseDbContext()
    { }

    protected DataAccessorSnakeCaseDbContext(DbContextOptions options)
           : base(options)
    {
    }

    IDataQuery<T, U> IDataAccessor.GetDataQuery<T, U>()
           => GetQuery<T, U>();

    DbSetDataQuery<T, U> IDbContext.GetDbSetDataQuery<T, U>()
        => (DbSetDataQuery<T, U>)GetQuery<T, U>();

    /// <summary>
    /// Each entity type's query object is created on first request and kept for this context's
    /// lifetime.
    /// </summary>
    protected virtual IDataQuery<T, U> GetQuery<T, U>()
        where T : class, IEntity<U>
    {
        var typeName = typeof(T).Name;
        if (!_sets.TryGetValue(typeof(T).FullName!, out object? val))
        {
            val = this.DbSetDataQuery<T, U>(typeName);
            _sets.Add(typeof(T).FullName!, val);
        }
        // The cast fails if the cached entry was created with another id type for a type of the
        // same name.
        return (IDataQuery<T, U>)val;
    }

    private DbSetDataQuery<T, U> DbSetDataQuery<T, U>(string typeName)
        where T : class, IEntity<U>
        => new(GetIQueryable<T>(typeName), Add, AddRange, Update, UpdateRange, Remove, RemoveRange, AddAsync);

    protected virtual IQueryable<T> GetIQueryable<T>(string typeName)
    {
        var type = typeof(T);
        if (!type.IsClass)
        {
            return GetIQuerableManually<T>(typeName);
        }
        // Assumes the first public generic method named Set is the overload with no parameters,
        // since Invoke passes none.
        var method
            = GetType().GetMethods()
            .Where(x => x.Name == "Set")
            .Where(x => x.IsGenericMethod)
            .FirstOrDefault();

        var t
                = (IQueryable<T>?)method!.MakeGenericMethod(type)
                                        .Invoke(this, null);
        // Uses the manual path when reflection yields no queryable.
        return t ?? GetIQuerableManually<T>(typeName);
    }

    /// <summary>
    /// Run the action in a transaction, and rollback in
    /// case of an exception.
    /// </summary>
    /// <param name="action">
    /// Action to run.
    /// </param>
    public virtual void RunInATransaction(Action action)
    {
        using var transaction = Database.BeginTransaction();
        // Commit sits inside the try, so a failed commit is also rolled back before the exception
        // propagates.
        try
        {
            action();
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Run the task in a transaction, and rollback in
    /// case of an exception.
    /// </summary>
    /// <param name="task">
    /// Async method to run.
    /// </param>
    public virtual async Task RunInATransactionAsync(Func<Task> task)
    {
        using var transaction = await Database.BeginTransactionAsync();
        try
        {
            // Awaiting here keeps later asynchronous failures inside the try so the transaction
            // rolls back.
            await task();
            await transaction.CommitAsync();
        }
        catch
        {
            await transaction.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Exposes the raw DbSet, whose queries use this context's default tracking setting.
    /// </summary>
    IQueryable<TEntity> IDbContext.GetQueryable<TEntity, TEntityId>()
    {
        return Set<TEntity>();
    }
}
