/*
 * Adds create operations to a read repository over plain entities, in the same way as the
 * deletable variant. Each add is forwarded to the data query that the accessor returns for T and
 * U, and saving and transactions go straight to the accessor.
 */
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories {
    public abstract class CRRepository<T, U, Q> : RRepository<T, U, Q>, ICRRepository<T, U, Q>
        where T : class, IEntity<U> where Q : BaseQuery<T, U> {
        protected CRRepository(IDataAccessor dataAccessor)
            : base(dataAccessor) {
        }
        public virtual void Add(T t) {
            DataAccessor.GetDataQuery<T, U>().Add(t);
        }
        public virtual async Task AddAsync(T t) {
            await DataAccessor.GetDataQuery<T, U>().AddAsync(t).ConfigureAwait(false);
        }
        public virtual void AddRange(IEnumerable<T> ts) {
            DataAccessor.GetDataQuery<T, U>().AddRange(ts);
        }
        public virtual async Task AddRangeAsync(IEnumerable<T> ts) {
            await DataAccessor.GetDataQuery<T, U>().AddRangeAsync(ts)
                .ConfigureAwait(false);
        }
        /// <summary>
        /// The action runs inside whatever transaction handling the accessor provides; this class
        /// adds no commit or rollback of its own.
        /// </summary>
        public virtual void RunInATransaction(Action action) {
            DataAccessor
                .RunInATransaction(action);
        }
        /// <summary>
        /// Unlike the other members, this one is not virtual, so a subclass can hide it but not
        /// override it.
        /// </summary>
        public int SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        public virtual async Task<int> SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync().ConfigureAwait(false);
        }
    }
}
