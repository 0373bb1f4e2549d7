/*
 * Runs read-only queries for entities of type T through Entity Framework Core. Each method starts
 * from DataAccessor.GetDataQuery<T, U>() and adds operators in a fixed order: the filter, then the
 * ordering, then the Select projection, then paging through GetSkippedAsync with an offset and a
 * limit that defaults to 25. Paged methods that take no ordering expression sort by CreatedAt, so
 * repeated calls page through rows in a stable order. The GetAsync overload that takes a Q query
 * object leaves filtering to the query itself and sorting to GetSorted. ExistsAsync, CountAsync
 * and the single-result GetFieldsAsync take only a predicate, and that GetFieldsAsync returns the
 * default of V when no row matches, because it ends in FirstOrDefaultAsync.
 */
namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;

using Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Core.DTOs.Queries;
using Core.Entities;
using Core.Helpers;

/// <inheritdoc/>
public abstract class RRepository<T, U, Q>
    : Infrastructure.Repositories.RRepository<T, U, Q>
    where T : class, IEntity<U>
    where Q : BaseQuery<T, U>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RRepository{T,U,Q}"/> class.
    /// </summary>
    /// <param name="dataAccessor">Data access context to use for data queries</param>
    protected RRepository(IDataAccessor dataAccessor)
        : base(dataAccessor)
    {
    }

    /// <inheritdoc/>
    public override async Task<IEnumerable<T>> GetAsync(Q query)
    {
        // The variable is declared as IQueryable<T> so that the results of Filter and GetSorted
        // can be assigned back to it. Each step only adds to the query expression. Nothing is sent
        // to the database until GetSkippedAsync is awaited, so the whole chain runs as a single
        // query.
        IQueryable<T> dataQuery = DataAccessor
            .GetDataQuery<T, U>()
            .AsQueryable();
        // The filtering rules come from the query object, not from a predicate parameter as in the
        // other methods. Filtering comes before sorting and paging so that the offset counts only
        // matching rows. If paging came first, a page could hold fewer than Limit matches even
        // when more exist.
        dataQuery = query.Filter(dataQuery);
        // GetSorted receives the already filtered query and the query object, so the query object
        // decides the sort. Sorting must come before paging. Without a defined order the database
        // may return rows in any order, and pages fetched in separate calls could repeat or miss
        // rows.
        dataQuery = GetSorted(dataQuery, query);
        // Offset and Limit are taken from the query object as they are, with no default here,
        // unlike the limit of 25 in the other overloads. This await has no ConfigureAwait(false),
        // whereas every other method in the class adds it. Its continuation therefore resumes on
        // the caller's captured context, if there is one.
        return await dataQuery.GetSkippedAsync(query.Offset, query.Limit);
    }

    /// <inheritdoc/>
    public override async Task<V> GetFieldsAsync<V>(
        Expression<Func<T, V>> selector, 
        Expression<Func<T, bool>> predicate) 
        
        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .Select(selector)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<T>> GetAsync(int offset, int limit = 25) 
    
        => await DataAccessor
            .GetDataQuery<T, U>()
            .OrderBy(x => x.CreatedAt)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<T>> GetFilteredAsync(
        Expression<Func<T, bool>> predicate, 
        int offset, 
        int limit = 25)
        
        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .OrderBy(x => x.CreatedAt)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<T>> GetOrderedAsync(
        Expression<Func<T, object>> orderBy,
        int offset,
        int limit = 25)

        => await DataAccessor
            .GetDataQuery<T, U>()
            .OrderBy(orderBy)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);
    
    /// <inheritdoc/>
    public override async Task<IEnumerable<T>> GetOrderedDescendinglyAsync(
        Expression<Func<T, object>> orderBy,
        int offset,
        int limit = 25)

        => await DataAccessor
            .GetDataQuery<T, U>()
            .OrderByDescending(orderBy)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<T>> GetFilteredAndOrderedAsync(
        Expression<Func<T, bool>> predicate,
        Expression<Func<T, object>> orderBy,
        int offset,
        int limit = 25)

        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .OrderBy(orderBy)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<T>> GetFilteredAndOrderedDescendinglyAsync(
        Expression<Func<T, bool>> predicate,
        Expression<Func<T, object>> orderBy,
        int offset,
        int limit = 25)
        
        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .OrderByDescending(orderBy)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<V>> GetFieldsAsync<V>(
        Expression<Func<T, V>> selector,
        int offset,
        int limit = 25)

        => await DataAccessor
            .GetDataQuery<T, U>()
            .OrderBy(x => x.CreatedAt)
            .Select(selector)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);
    
    /// <inheritdoc/>
    public override async Task<IEnumerable<V>> GetFieldsFilteredAsync<V>(
        Expression<Func<T, V>> selector,
        Expression<Func<T, bool>> predicate,
        int offset,
        int limit = 25)

        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .OrderBy(x => x.CreatedAt)
            .Select(selector)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<V>> GetFieldsOrderedAsync<V>(
        Expression<Func<T, V>> selector,
        Expression<Func<T, object>> orderBy,
        int offset,
        int limit = 25)

        => await DataAccessor
            .GetDataQuery<T, U>()
            .OrderBy(orderBy)
            .Select(selector)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<V>> GetFieldsOrderedDescendinglyAsync<V>(
        Expression<Func<T, V>> selector, 
        Expression<Func<T, object>> orderBy, 
        int offset,
        int limit = 25)
        
        => await DataAccessor
            .GetDataQuery<T, U>()
            .OrderByDescending(orderBy)
            .Select(selector)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<V>> GetFieldsFilteredAndOrderedAsync<V>(
        Expression<Func<T, V>> selector,
        Expression<Func<T, bool>> predicate,
        Expression<Func<T, object>> orderBy,
        int offset,
        int limit = 25)

        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .OrderBy(orderBy)
            .Select(selector)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<IEnumerable<V>> GetFieldsFilteredAndOrderedDescendinglyAsync<V>(
        Expression<Func<T, V>> selector, 
        Expression<Func<T, bool>> predicate, 
        Expression<Func<T, object>> orderBy, 
        int offset,
        int limit = 25)
        
        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .OrderByDescending(orderBy)
            .Select(selector)
            .GetSkippedAsync(offset, limit)
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<bool> ExistsAsync(Expression<Func<T, bool>> predicate)
    
        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .AnyAsync()
            .ConfigureAwait(false);

    /// <inheritdoc/>
    public override async Task<int> CountAsync(Expression<Func<T, bool>> predicate) 
    
        => await DataAccessor
            .GetDataQuery<T, U>()
            .Where(predicate)
            .CountAsync()
            .ConfigureAwait(false);
}
