using Microsoft.EntityFrameworkCore;
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter;

/// <summary>
/// A static class where that has extension methods on <see cref="IQueryable{T}"/>.
/// </summary>
public static class QueryableExtensions
{
    /// <summary>
    /// Gets a skipped result of <typeparamref name="T"/>. The skipping was applied by <paramref name="offset"/> and
    /// <paramref name="limit"/>.
    /// </summary>
    ///
    /// <typeparam name="T">Type of returned collection items.</typeparam>
    ///
    /// <param name="offset">Offset to skip by.</param>
    /// <param name="limit">Limit to limit by.</param>
    /// <param name="cancellationToken">
    /// A cancellation token to observe while waiting for the task to complete.
    /// </param>
    ///
    /// <returns>
    /// Returns a task that represents the connection operation. The task's result is skipped
    /// (using the provided <paramref name="offset"/> &amp; <paramref name="limit"/>) collection of type
    /// <typeparamref name="T"/>.
    /// </returns>
    public static Task<T[]> GetSkippedAsync<T>(this IQueryable<T> queryable, int offset, int limit = 25,
        CancellationToken cancellationToken = default)
    {
        // Skip then Take maps to OFFSET/LIMIT in SQL; without a stable OrderBy on the queryable,
        // pages may overlap or miss rows. Example: offset 50, limit 25 returns rows 51 to 75.
        return queryable.Skip(offset).Take(limit).ToArrayAsync(cancellationToken);
    }

    /// <summary>
    /// Gets a skipped result of <typeparamref name="TEntity"/>. The skipping was applied by <paramref name="query"/>.
    /// </summary>
    ///
    /// <typeparam name="TEntity">
    /// Type of returned collection items. Must implements <see cref="IEntity"/>.
    /// </typeparam>
    /// <typeparam name="TQuery">
    /// Type of the query parameter. Must implements <see cref="IGetQuery{TEntity}"/>.
    /// </typeparam>
    ///
    /// <param name="query">Query parameter.</param>
    /// <param name="cancellationToken">
    /// A cancellation token to observe while waiting for the task to complete.
    /// </param>
    ///
    /// <returns>
    /// Returns a task that represents the connection operation. The task's result is skipped
    /// (using the provided <paramref name="query"/>) collection of type <typeparamref name="TEntity"/>.
    /// </returns>
    public static Task<TEntity[]> GetSkippedAsync<TEntity, TQuery>(this IQueryable<TEntity> queryable,
        TQuery query, CancellationToken cancellationToken = default)
        where TEntity : class, IEntity
        where TQuery : IGetQuery<TEntity>
    {
        // The query object supplies its own skipping, so paging and filtering rules live in
        // IGetQuery rather than here.
        return query.GetSkipped(queryable).ToArrayAsync(cancellationToken);
    }

    /// <summary>
    /// Gets a skipped result of <typeparamref name="T"/>. The skipping was applied by <paramref name="modifier"/>.
    /// </summary>
    ///
    /// <typeparam name="T">Type of returned collection items.</typeparam>
    ///
    /// <param name="modifier">Query parameter.</param>
    /// <param name="cancellationToken">
    /// A cancellation token to observe while waiting for the task to complete.
    /// </param>
    ///
    /// <returns>
    /// Returns a task that represents the connection operation. The task's result is skipped
    /// (using the provided <paramref name="modifier"/>) collection of type <typeparamref name="T"/>.
    /// </returns>
    public static Task<T[]> GetSkippedAsync<T>(this IQueryable<T> queryable, Func<IQueryable<T>, IQueryable<T>>
        modifier, CancellationToken cancellationToken = default)
    {
        // The modifier may filter, order or page freely; whatever IQueryable it returns is
        // executed as is, so a modifier that adds no Take loads every matching row.
        return modifier.Invoke(queryable)
            .ToArrayAsync(cancellationToken);
    }
}
