/*
 * Adds update operations on top of the create repository for soft-deletable entities. Each update
 * forwards to the accessor's data query for T and U. CRUDRepository builds its soft delete on
 * these methods, so overriding them also changes how Delete and DeleteRange behave. The remaining
 * members explicitly implement SaveChanges and SaveChangesAsync for four interfaces, and each
 * calls the accessor.
 */
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories {
    public abstract class CRURepositoryOfDeletable<T, U, Q>
        : CRRepositoryOfDeletable<T, U, Q>,
        ICRURepository<T, U, Q> where T : class, IDeletableEntity<U>
        where Q : BaseQuery<T, U> {

        protected CRURepositoryOfDeletable(IDataAccessor dataAccessor)
            : base(dataAccessor) {
        }
        public virtual void Update(T t) {
            DataAccessor.GetDataQuery<T, U>().Update(t);
        }
        public virtual async Task UpdateAsync(T t) {
            await DataAccessor.GetDataQuery<T, U>().UpdateAsync(t)
                .ConfigureAwait(false);
        }
        /// <summary>
        /// When called from DeleteRange, UpdateRange receives a sequence that has already been
        /// walked once.
        /// </summary>
        public virtual void UpdateRange(IEnumerable<T> ts) {
            DataAccessor.GetDataQuery<T, U>().UpdateRange(ts);
        }
        public virtual async Task UpdateRangeAsync(IEnumerable<T> ts) {
            await DataAccessor.GetDataQuery<T, U>().UpdateRangeAsync(ts)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Because these are explicit implementations, a call through ICRepository, ICRRepository,
        /// ICRURepository or IURepository reaches these bodies rather than the public inherited
        /// SaveChanges, though both call the same accessor method.
        /// </summary>
        int ICRepository<T, U>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> ICRepository<T, U>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }
        int ICRRepository<T, U, Q>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> ICRRepository<T, U, Q>.SaveChangesAsync() {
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
        int IURepository<T, U>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> IURepository<T, U>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
        }
    }

}
