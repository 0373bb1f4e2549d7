/*
 * Marks entities of type T for update in an EF Core context and writes them out on request.
 * UpdateAsync and UpdateRangeAsync only change tracking state and return at once. Nothing reaches
 * the database until SaveChangesAsync runs on the same XDbContext.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.EFCoreAdapter;

namespace Melrinix.X.Common.Infrastructure.Repositories;

public class URepository<T, U> : IURepository<T, U> where T : class, IEntity<U>
{
    protected readonly XDbContext XDbContext;

    public URepository(XDbContext xDbContext)
    {
        XDbContext = xDbContext;
    }

    public virtual Task UpdateAsync(T t, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<T>().Update(t);

        return Task.CompletedTask;
    }

    public virtual Task UpdateRangeAsync(IEnumerable<T> ts, CancellationToken cancellationToken = default)
    {
        XDbContext.Set<T>().UpdateRange(ts);

        return Task.CompletedTask;
    }

    public virtual Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // The result is the count of state entries EF Core wrote. It covers every pending change
        // on the shared context, not just entities of type T.
        return XDbContext.SaveChangesAsync(cancellationToken);
    }
}
