using Microsoft.EntityFrameworkCore;
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using System.Linq.Expressions;

#if NETSTANDARD2_0
using System.Linq;
#endif

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories
{
    public class RRepository<TEntity> : IRRepository<TEntity> where TEntity : class, IEntity
    {
        public readonly XDbContext XDbContext;

        public RRepository(XDbContext xDbContext)
        {
            XDbContext = xDbContext;
        }

        public virtual IQueryable<TEntity> GetQueryable(Expression<Func<TEntity, bool>> predicate)
            => XDbContext.Set<TEntity>().AsQueryable().Where(predicate);

        public virtual IQueryable<TEntity> GetQueryable<TQuery>(TQuery query) where TQuery : IGetQuery<TEntity>
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            if (query is Dtos.Queries.GetQuery<TEntity> efQuery)
                queryable = efQuery.GetFiltered(queryable, XDbContext);
            else
                queryable = query.GetFiltered(queryable);
            return queryable;
        }

        public virtual IQueryable<TEntity> GetQueryable()
            => XDbContext.Set<TEntity>().AsQueryable();

        public virtual Task<TEntity[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
            where TQuery : IGetQuery<TEntity>
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            if (query is Dtos.Queries.GetQuery<TEntity> efQuery)
                queryable = efQuery.GetFiltered(queryable, XDbContext);
            else
                queryable = query.GetFiltered(queryable);
            return query.GetSorted(queryable)
                .GetSkippedAsync(query, cancellationToken);
        }

        public virtual Task<V[]> GetAsync<V, TEntity2>(
            Func<IQueryable<TEntity>,
            IQueryable<TEntity2>,
            IQueryable<V>> query,
            CancellationToken cancellationToken = default)
            where TEntity2 : class
        {
            IQueryable<TEntity> queryable1 = XDbContext.Set<TEntity>().AsQueryable();
            IQueryable<TEntity2> queryable2 = XDbContext.Set<TEntity2>().AsQueryable();
            return query(queryable1, queryable2)
                .ToArrayAsync(cancellationToken);
        }

        public virtual Task<V[]> GetAsync<V, TEntity2, TEntity3>(
            Func<IQueryable<TEntity>,
                IQueryable<TEntity2>,
                IQueryable<TEntity3>,
                IQueryable<V>> query,
            CancellationToken cancellationToken = default)
            where TEntity2 : class
            where TEntity3 : class
        {
            IQueryable<TEntity> queryable1 = XDbContext.Set<TEntity>().AsQueryable();
            IQueryable<TEntity2> queryable2 = XDbContext.Set<TEntity2>().AsQueryable();
            IQueryable<TEntity3> queryable3 = XDbContext.Set<TEntity3>().AsQueryable();
            return query(queryable1, queryable2, queryable3)
                .ToArrayAsync(cancellationToken);
        }

        public virtual Task<V[]> GetAsync<V, TEntity2, TEntity3, TEntity4>(
            Func<IQueryable<TEntity>,
                IQueryable<TEntity2>,
                IQueryable<TEntity3>,
                IQueryable<TEntity4>,
                IQueryable<V>> query,
            CancellationToken cancellationToken = default)
            where TEntity2 : class
            where TEntity3 : class
            where TEntity4 : class
        {
            IQueryable<TEntity> queryable1 = XDbContext.Set<TEntity>().AsQueryable();
            IQueryable<TEntity2> queryable2 = XDbContext.Set<TEntity2>().AsQueryable();
            IQueryable<TEntity3> queryable3 = XDbContext.Set<TEntity3>().AsQueryable();
            IQueryable<TEntity4> queryable4 = XDbContext.Set<TEntity4>().AsQueryable();
            return query(queryable1, queryable2, queryable3, queryable4)
                .ToArrayAsync(cancellationToken);
        }

        public virtual Task<V[]> GetAsync<V, TEntity2, TEntity3, TEntity4, TEntity5>(
            Func<IQueryable<TEntity>,
                IQueryable<TEntity2>,
                IQueryable<TEntity3>,
                IQueryable<TEntity4>,
                IQueryable<TEntity5>,
                IQueryable<V>> query,
            CancellationToken cancellationToken = default)
            where TEntity2 : class
            where TEntity3 : class
            where TEntity4 : class
            where TEntity5 : class
        {
            IQueryable<TEntity> queryable1 = XDbContext.Set<TEntity>().AsQueryable();
            IQueryable<TEntity2> queryable2 = XDbContext.Set<TEntity2>().AsQueryable();
            IQueryable<TEntity3> queryable3 = XDbContext.Set<TEntity3>().AsQueryable();
            IQueryable<TEntity4> queryable4 = XDbContext.Set<TEntity4>().AsQueryable();
            IQueryable<TEntity5> queryable5 = XDbContext.Set<TEntity5>().AsQueryable();
            return query(queryable1, queryable2, queryable3, queryable4, queryable5)
                .ToArrayAsync(cancellationToken);
        }

        public virtual Task<V[]> GetAsync<V>(
            Func<IQueryable<TEntity>, Func<Type, IQueryable>, IQueryable<V>> query,
            CancellationToken cancellationToken = default)
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            return query(queryable, Set)
                .ToArrayAsync(cancellationToken);
        }

        public virtual Task<V?> GetFieldsAsync<V>(
            Expression<Func<TEntity, V>> selector,
            Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>()
                .Where(predicate)
                .Select(selector)
                .FirstOrDefaultAsync(cancellationToken);

        public virtual Task<TEntity[]> GetAsync(
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            if (typeof(TEntity).GetInterface(typeof(IEntity<>).FullName!) != null)
            {
                var parameter = Expression.Parameter(typeof(TEntity), "x");
                queryable = queryable.OrderBy(Expression.Lambda<Func<TEntity, object>>(
                    Expression.Call(
                        typeof(EF),
                        nameof(EF.Property),
                        [typeof(object)],
                        parameter,
                        Expression.Constant("Id")),
                    parameter));
            }
            return queryable
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);
        }

        public virtual Task<TEntity[]> GetFilteredAsync(
            Expression<Func<TEntity, bool>> predicate,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().Where(predicate);
            if (typeof(TEntity).GetInterface(typeof(IEntity<>).FullName!) != null)
            {
                var parameter = Expression.Parameter(typeof(TEntity), "x");
                queryable = queryable.OrderBy(Expression.Lambda<Func<TEntity, object>>(
                    Expression.Call(
                        typeof(EF),
                        nameof(EF.Property),
                        [typeof(object)],
                        parameter,
                        Expression.Constant("Id")),
                    parameter));
            }
            return queryable
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);
        }

        public virtual Task<TEntity[]> GetFilteredAsync(
            IQueryable<TEntity> queryable,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
        {
            if (typeof(TEntity).GetInterface(typeof(IEntity<>).FullName!) != null)
            {
                var parameter = Expression.Parameter(typeof(TEntity), "x");
                queryable = queryable.OrderBy(Expression.Lambda<Func<TEntity, object>>(
                    Expression.Call(
                        typeof(EF),
                        nameof(EF.Property),
                        [typeof(object)],
                        parameter,
                        Expression.Constant("Id")),
                    parameter));
            }
            return queryable.GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);
        }

        public virtual Task<TEntity[]> GetOrderedAsync(
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().OrderBy(orderBy)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);

        public virtual Task<TEntity[]> GetOrderedDescendinglyAsync(
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().OrderByDescending(orderBy)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);

        public virtual Task<TEntity[]> GetFilteredAndOrderedAsync(
            Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().Where(predicate).OrderBy(orderBy)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);

        public virtual Task<TEntity[]> GetFilteredAndOrderedDescendinglyAsync(
            Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().Where(predicate).OrderByDescending(orderBy)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);

        public virtual Task<V[]> GetFieldsAsync<V>(
            Expression<Func<TEntity, V>> selector,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            if (typeof(TEntity).GetInterface(typeof(IEntity<>).FullName!) != null)
            {
                var parameter = Expression.Parameter(typeof(TEntity), "x");
                queryable = queryable.OrderBy(Expression.Lambda<Func<TEntity, object>>(
                    Expression.Call(
                        typeof(EF),
                        nameof(EF.Property),
                        [typeof(object)],
                        parameter,
                        Expression.Constant("Id")),
                    parameter));
            }
            return queryable.Select(selector)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);
        }

        public virtual Task<V[]> GetFieldsFilteredAsync<V>(
            Expression<Func<TEntity, V>> selector,
            Expression<Func<TEntity, bool>> predicate,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().Where(predicate);
            if (typeof(TEntity).GetInterface(typeof(IEntity<>).FullName!) != null)
            {
                var parameter = Expression.Parameter(typeof(TEntity), "x");
                queryable = queryable.OrderBy(Expression.Lambda<Func<TEntity, object>>(
                    Expression.Call(
                        typeof(EF),
                        nameof(EF.Property),
                        [typeof(object)],
                        parameter,
                        Expression.Constant("Id")),
                    parameter));
            }
            return queryable.Select(selector)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);
        }

        public virtual Task<V[]> GetFieldsOrderedAsync<V>(
            Expression<Func<TEntity, V>> selector,
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
        {
            return XDbContext.Set<TEntity>().OrderBy(orderBy).Select(selector)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);
        }

        public virtual Task<V[]> GetFieldsOrderedDescendinglyAsync<V>(
            Expression<Func<TEntity, V>> selector,
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().OrderByDescending(orderBy).Select(selector)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);

        public virtual Task<V[]> GetFieldsFilteredAndOrderedAsync<V>(
            Expression<Func<TEntity, V>> selector,
            Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().Where(predicate).OrderBy(orderBy).Select(selector)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken);

        public virtual async Task<V[]> GetFieldsFilteredAndOrderedDescendinglyAsync<V>(
            Expression<Func<TEntity, V>> selector,
            Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> orderBy,
            int offset,
            int limit = 25,
            CancellationToken cancellationToken = default)
            => await XDbContext.Set<TEntity>().Where(predicate).OrderByDescending(orderBy).Select(
                selector)
                .GetSkippedAsync(
                offset: offset,
                limit: limit,
                cancellationToken: cancellationToken)
                .ConfigureAwait(false);

        public virtual Task<bool> AnyAsync(
            Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().AnyAsync(predicate, cancellationToken);

        public virtual Task<int> CountAsync(
            Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().CountAsync(predicate, cancellationToken);

        public virtual Task<int> CountAsync<TQuery>(
            TQuery query,
            CancellationToken cancellationToken = default)
            where TQuery : IGetQuery<TEntity>
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            if (query is Dtos.Queries.GetQuery<TEntity> efQuery)
                queryable = efQuery.GetFiltered(queryable, XDbContext);
            else
                queryable = query.GetFiltered(queryable);
            return queryable.CountAsync(cancellationToken);

        }

        public virtual Task<bool> AnyAsync<TQuery>(
            TQuery query,
            CancellationToken cancellationToken = default)
            where TQuery : IGetQuery<TEntity>
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            if (query is Dtos.Queries.GetQuery<TEntity> efQuery)
                queryable = efQuery.GetFiltered(queryable, XDbContext);
            else
                queryable = query.GetFiltered(queryable);
            return queryable.AnyAsync(cancellationToken);
        }

        public virtual Task<V[]> GetFieldsAsync<V, TQuery>(
            Expression<Func<TEntity, V>> selector,
            TQuery query,
            CancellationToken cancellationToken = default)
            where TQuery : IGetQuery<TEntity>
        {
            IQueryable<TEntity> queryable = XDbContext.Set<TEntity>().AsQueryable();
            if (query is Dtos.Queries.GetQuery<TEntity> efQuery)
                queryable = efQuery.GetFiltered(queryable, XDbContext);
            else
                queryable = query.GetFiltered(queryable);
            queryable = query.GetSorted(queryable);
            return queryable.Select(selector).ToArrayAsync(cancellationToken);
        }

        public virtual Task<TEntity?> FindAsync(
            IQueryable<TEntity> queryable,
            CancellationToken cancellationToken = default)
            => queryable.FirstOrDefaultAsync(cancellationToken);

        public virtual Task<TEntity?> FindAsync(
            Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
            => FirstOrDefaultAsync(predicate, cancellationToken);

        public virtual Task<TEntity?> FirstOrDefaultAsync(
            Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
            => XDbContext.Set<TEntity>().Where(predicate).FirstOrDefaultAsync(cancellationToken);

        protected virtual IQueryable Set(Type T)
            => (typeof(DbContext).GetMethods()
                .Single(p =>
                    p.Name == nameof(XDbContext.Set) &&
                    p.ContainsGenericParameters &&
                    !p.GetParameters().Any())
                .MakeGenericMethod(T)
                .Invoke(XDbContext, null) as IQueryable) ?? throw new NullReferenceException();
    }
}
