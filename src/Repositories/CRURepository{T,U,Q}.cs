/*
 * Adds update operations to the create repository for plain entities. Update and UpdateAsync
 * forward one entity, and the range methods forward a sequence, to the data query the accessor
 * returns for T and U. The rest explicitly implement SaveChanges and SaveChangesAsync for
 * ICRepository, ICRURepository and IURepository, all calling the accessor.
 */
using Melrinix.X.Common.Core.DTOs.Queries;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories {
    public abstract class CRURepository<T, U, Q> : CRRepository<T, U, Q>,
        ICRURepository<T, U, Q> where T : class, IEntity<U>
        where Q : BaseQuery<T, U> {

        protected CRURepository(IDataAccessor dataAccessor)
            : base(dataAccessor) {
        }
        /// <summary>
        /// All four update methods are virtual, so a subclass can change how entities reach the
        /// data query.
        /// </summary>
        public virtual void Update(T t) {
            DataAccessor.GetDataQuery<T, U>().Update(t);
        }
        public virtual async Task UpdateAsync(T t) {
            await DataAccessor.GetDataQuery<T, U>().UpdateAsync(t)
                .ConfigureAwait(false);
        }
        public virtual void UpdateRange(IEnumerable<T> ts) {
            DataAccessor.GetDataQuery<T, U>().UpdateRange(ts);
        }
        public virtual async Task UpdateRangeAsync(IEnumerable<T> ts) {
            await DataAccessor.GetDataQuery<T, U>().UpdateRangeAsync(ts)
                .ConfigureAwait(false);
        }


        /// <summary>
        /// Calls made through these interfaces land here instead of on the inherited public
        /// SaveChanges; both return the accessor's int result.
        /// </summary>
        int ICRepository<T, U>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        int ICRURepository<T, U, Q>.SaveChanges() {
            return DataAccessor.SaveChanges();
        }
        async Task<int> ICRURepository<T, U, Q>.SaveChangesAsync() {
            return await DataAccessor.SaveChangesAsync()
                .ConfigureAwait(false);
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
    }

}
