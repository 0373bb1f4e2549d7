/*
 * Lets an EF Core context act as the data accessor. On first use, GetQuery builds one
 * DbSetDataQuery per entity type from the queryable a subclass returns for the type's name, plus
 * the context's own add, update and remove methods. It caches that wrapper for later calls.
 * RunInATransaction wraps work in a database transaction.
 */
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Collections.Generic;
using System.Linq;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter {


    public abstract partial class SnakeCaseDataAccessorDbContext
        : SnakeCaseDbContext, IDbContext, IDataAccessor {

        protected SnakeCaseDataAccessorDbContext() { }
        protected SnakeCaseDataAccessorDbContext(DbContextOptions options) : base(options) { }


        IDataQuery<T, U> IDataAccessor.GetDataQuery<T, U>() {
            return GetQuery<T, U>();
        }
        DbSetDataQuery<T, U> IDbContext.GetDbSetDataQuery
            <T, U>() {
            // The cast holds for wrappers made by GetQuery, which only creates DbSetDataQuery
            // instances.
            return (DbSetDataQuery<T, U>)GetQuery<T, U>();
        }

      private readonly Dictionary<string, object> _sets = new();

      /// <summary>
      /// Wrappers are cached per context by the entity's full type name, so two entity types with
      /// the same Name in different namespaces each get their own entry.
      /// </summary>
      protected IDataQuery<T, U> GetQuery<T, U>()
            where T : class, IEntity<U>
        {


            // GetIQueryable receives the short Name, not FullName. Same-named types in different
            // namespaces therefore get separate wrappers built from the same name.
            string typeName = typeof(T).Name;

            if (!_sets.TryGetValue(typeof(T).FullName!, out object? set))
            {
                set = DbSetDataQuery<T, U>(typeName);
                _sets.Add(typeof(T).FullName!, set);
            }

            return (IDataQuery<T, U>)set;

        }




        /// <summary>
        /// Commit runs only if action returns. Any exception rolls back the transaction and is
        /// rethrown with its stack, and the using disposes the transaction either way.
        /// </summary>
        public virtual void RunInATransaction(System.Action action) {
            using IDbContextTransaction transaction = Database.BeginTransaction();
            try {
                action();
                transaction.Commit();
            }
            catch {
                transaction.Rollback();
                throw;
            }
        }
        /// <summary>
        /// Returns the set directly, without GetIQueryable or the cache.
        /// </summary>
        IQueryable<TEntity> IDbContext.GetQueryable<TEntity, TEntityId>() {
            return Set<TEntity>();
        }

        protected abstract IQueryable<T> GetIQueryable<T>(string typeName);

        private DbSetDataQuery<T, U> DbSetDataQuery<T, U>(string typeName)
            where T : class, IEntity<U>
            => new(GetIQueryable<T>(typeName), Add, AddRange, Update, UpdateRange, Remove, RemoveRange, AddAsync);
    }


}
