/*
 * Completes create, read, update and delete for soft-deletable entities, with two kinds of
 * removal. Delete and DeleteRange call each entity's own Delete() and then send it through the
 * inherited update path. Remove and RemoveRange hand the entity to the data query's remove methods
 * instead. Each interface that declares SaveChanges gets an explicit implementation here, and all
 * of them are routed to the same accessor call.
 */
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories {
    public abstract class CRUDRepository<T, U, Q>
        : CRURepositoryOfDeletable<T, U, Q>, ICRUDRepository<T, U, Q>
        where T : class, IDeletableEntity<U> where Q : BaseQuery<T, U> {
        protected CRUDRepository(IDataAccessor dataAccessor)
            : base(dataAccessor) {
        }

        /// <summary>
        /// Delete() runs before Update so that the entity's change is already made when it is
        /// handed on. This method and the other synchronous delete and remove methods are not
        /// virtual.
        /// </summary>
        public void Delete(T t) {
            t.Delete();
            Update(t);
        }
        public virtual async Task DeleteAsync(T t) {
            t.Delete();
            await UpdateAsync(t).ConfigureAwait(false);
        }
        /// <summary>
        /// The sequence is enumerated twice, once to mark each entity and once inside UpdateRange,
        /// so it must yield the same instances both times. An empty sequence just passes an empty
        /// range on.
        /// </summary>
        public void DeleteRange(IEnumerable<T> ts) {
            foreach (T t in ts) {
                t.Delete();
            }

            UpdateRange(ts);
        }
        public virtual async Task DeleteRangeAsync(IEnumerable<T> ts) {
            foreach (T t in ts) {
                t.Delete();
            }

            await UpdateRangeAsync(ts).ConfigureAwait(false);
        }
        public void Remove(T t) {
            DataAccessor.GetDataQuery<T, U>().Remove(t);
        }
        public virtual async Task RemoveAsync(T t) {
            await DataAccessor.GetDataQuery<T, U>().RemoveAsync(t)
                .ConfigureAwait(false);
        }
        public void RemoveRange(IEnumerable<T> ts) {
            DataAccessor.GetDataQuery<T, U>().RemoveRange(ts);
        }
        public virtual async Task RemoveRangeAsync(IEnumerable<T> ts) {
            await DataAccessor.GetDataQuery<T, U>().RemoveRangeAsync(ts)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Whichever interface a caller uses, SaveChanges and SaveChangesAsync reach DataAccessor
        /// and return its int result.
        /// </summary>
        int ICRUDRepository<T, U, Q>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> ICRUDRepository<T, U, Q>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }

        int ICRURepository<T, U, Q>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> ICRURepository<T, U, Q>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }
        int ICRepository<T, U>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> ICRepository<T, U>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }
        int IURepository<T, U>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> IURepository<T, U>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }
        int IDRepository<T, U>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> IDRepository<T, U>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }
    }
}
