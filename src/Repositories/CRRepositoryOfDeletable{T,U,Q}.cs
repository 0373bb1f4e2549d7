/*
 * Adds create operations to a read repository over soft-deletable entities. Each add method takes
 * the accessor held by the base class, fetches the per-type data query with GetDataQuery<T, U>()
 * and forwards the entity or sequence to it. SaveChanges, SaveChangesAsync and RunInATransaction
 * call the accessor itself.
 */
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories {
    public abstract class CRRepositoryOfDeletable<T, U, Q>
        : RRepositoryOfDeletable<T, U, Q>, ICRRepository<T, U, Q>
        where T : class, IDeletableEntity<U> where Q : BaseQuery<T, U> {
        protected CRRepositoryOfDeletable(IDataAccessor dataAccessor)
            : base(dataAccessor) {
        }

        /// <summary>
        /// Every add method is virtual, so a subclass can check or adjust entities before they
        /// reach the data query.
        /// </summary>
        public virtual void Add(T t) {
            DataAccessor.GetDataQuery<T, U>().Add(t);
        }

        public virtual void AddRange(IEnumerable<T> ts) {
            DataAccessor.GetDataQuery<T, U>().AddRange(ts);
        }
        public virtual int SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        public virtual void RunInATransaction(Action action) {
            DataAccessor.RunInATransaction(action);
        }
        /// <summary>
        /// ConfigureAwait(false) lets the continuation run without returning to the caller's
        /// synchronization context.
        /// </summary>
        public virtual async Task AddAsync(T t) {
            await DataAccessor.GetDataQuery<T, U>().AddAsync(t)
                .ConfigureAwait(false);
        }
        public virtual async Task AddRangeAsync(IEnumerable<T> ts) {
            await DataAccessor.GetDataQuery<T, U>().AddRangeAsync(ts)
                .ConfigureAwait(false);
        }
        public virtual async Task<int> SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }
    }
}
