using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter;

public abstract partial class DataAccessorDbContext
    : DbContext,
    IDbContext,
    IDataAccessor
{
    /// <summary>
    /// Caches one query object per entity, keyed by the full type name, so two entity types with
    /// the same name in different namespaces each get their own entry.
    /// </summary>
    private readonly Dictionary<string, object> _sets
        = new Dictionary<string, object>();

    protected DataAccessorDbContext()
    { }

    protected DataAccessorDbContext(DbContextOptions options)
        : base(options)
    {
    }

    IDataQuery<T, U> IDataAccessor.GetDataQuery<T, U>()
        => GetQuery<T, U>();

    DbSetDataQuery<T, U> IDbContext.GetDbSetDataQuery<T, U>()
        => (DbSetDataQuery<T, U>)GetQuery<T, U>();

    /// <summary>
    /// Built once per entity type on first use, then reused for the life of this context.
    /// </summary>
    protected virtual IDataQuery<T, U> GetQuery<T, U>()
        where T : class, IEntity<U>
    {
        var typeName = typeof(T).Name;
        if (!_sets.TryGetValue(typeof(T).FullName!, out object?val))
        {
            val = this.DbSetDataQuery<T, U>(typeName);
            _sets.Add(typeof(T).FullName!, val);
        }
        // Throws if a cached entry was built for the same type name with a different id type.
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
        // Takes the first public generic Set overload found by reflection and calls it with no
        // arguments, so it must be the parameterless one.
        var method
            = GetType().GetMethods()
            .Where(x => x.Name == "Set")
            .Where(x => x.IsGenericMethod)
            .FirstOrDefault();

        var t
                = (IQueryable<T>?)method!.MakeGenericMethod(type)
                                        .Invoke(this, null);
        // Falls back when Set returns null.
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
        using IDbContextTransaction transaction = Database.BeginTransaction();
        // Any exception from the action or the commit rolls back and is rethrown unchanged.
        try
        {
            action.Invoke();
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
        using IDbContextTransaction transaction
            = await Database.BeginTransactionAsync();
        // The task is awaited inside the try, so faults raised after its first await still trigger
        // the rollback.
        try
        {
            await task.Invoke();
            await transaction.CommitAsync();
        }
        catch
        {
            await transaction.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Returns the DbSet directly, so queries follow the context's default tracking behaviour.
    /// </summary>
    IQueryable<TEntity> IDbContext.GetQueryable<TEntity, TEntityId>()
    {
        return Set<TEntity>();
    }
}
