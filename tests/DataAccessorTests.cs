/*
 * Exercises the data access of the adapter contexts: data queries cached per entity type,
 * DbSetDataQuery reads and writes, transaction helpers that commit or roll back, and async id
 * generation on add. The theories run the same steps over several context types, each obtained
 * from TestDb.Fresh. Every change is written only when the context saves.
 */
using Microsoft.EntityFrameworkCore;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Tests;

public class DataAccessorTests
{
    /// <summary>
    /// Maps a theory's context name to a context from TestDb.Fresh; any name other than the first
    /// two gets SnakeAccessorStore.
    /// </summary>
    static Microsoft.EntityFrameworkCore.DbContext Fresh(string context) => context switch
    {
        nameof(AccessorStore) => TestDb.Fresh<AccessorStore>(),
        nameof(AccessorSnakeStore) => TestDb.Fresh<AccessorSnakeStore>(),
        _ => TestDb.Fresh<SnakeAccessorStore>(),
    };

    [Theory]
    [InlineData(nameof(AccessorStore))]
    [InlineData(nameof(AccessorSnakeStore))]
    [InlineData(nameof(SnakeAccessorStore))]
    public void Data_queries_are_cached_per_type_and_their_changes_are_saved(string context)
    {
        using var db = Fresh(context);
        var accessor = (IDbContext)db;
        var query = accessor.GetDataQuery<Item, int>();
        // Asking twice for the same types returns the same instance.
        Assert.Same(query, accessor.GetDataQuery<Item, int>());

        var item = new Item { Name = "a" };
        query.Add(item);
        db.SaveChanges();
        item.Name = "b";
        query.Update(item);
        db.SaveChanges();
        Assert.Equal("b", accessor.GetDbSetDataQuery<Item, int>().Find(item.Id).Name);
        // Querying through the INamed interface finds the same row as querying through Item.
        Assert.Equal("b", accessor.GetDbSetDataQuery<INamed, int>().Find(item.Id).Name);
        // Asking for IUnmapped makes GetDataQuery throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => accessor.GetDataQuery<IUnmapped, int>());

        query.Remove(item);
        db.SaveChanges();
        // Remove deletes the row outright, so no item is left.
        Assert.Equal(0, accessor.GetQueryable<Item, int>().Count());
    }

    [Theory]
    [InlineData(nameof(AccessorStore))]
    [InlineData(nameof(AccessorSnakeStore))]
    [InlineData(nameof(SnakeAccessorStore))]
    public void RunInATransaction_commits_work_that_succeeds_and_rolls_back_work_that_throws(string context)
    {
        using var db = Fresh(context);
        // dynamic binds RunInATransaction on the context's runtime type, and the lambdas are cast
        // to Action because a lambda cannot be passed to a dynamic call without a delegate type.
        dynamic accessor = db;
        accessor.RunInATransaction((Action)(() => Save(db, "kept")));
        // Save writes "lost" inside the work, yet the thrown TimeoutException rolls it back and
        // still reaches the caller.
        Assert.Throws<TimeoutException>(() =>
        {
            accessor.RunInATransaction((Action)(() =>
            {
                Save(db, "lost");
                throw new TimeoutException();
            }));
        });
        Assert.Equal(["kept"], db.Set<Item>().Select(x => x.Name).ToArray());
    }

    [Theory]
    [InlineData(nameof(AccessorStore))]
    [InlineData(nameof(AccessorSnakeStore))]
    public async Task RunInATransactionAsync_commits_work_that_succeeds_and_rolls_back_work_that_throws(string context)
    {
        using var db = Fresh(context);
        dynamic accessor = db;
        await accessor.RunInATransactionAsync((Func<Task>)(async () =>
        {
            // Task.Yield makes the rest of the work run after an await, so the transaction has to
            // hold across the asynchronous continuation.
            await Task.Yield();
            Save(db, "kept");
        }));
        await Assert.ThrowsAsync<TimeoutException>(async () =>
        {
            await accessor.RunInATransactionAsync((Func<Task>)(async () =>
            {
                await Task.Yield();
                Save(db, "lost");
                throw new TimeoutException();
            }));
        });
        Assert.Equal(["kept"], db.Set<Item>().Select(x => x.Name).ToArray());
    }

    [Fact]
    public async Task DbSetDataQuery_reads_and_changes_over_a_DbSet_and_over_a_queryable_with_delegates()
    {
        using var db = TestDb.Fresh<AccessorStore>();
        // The same checks run over a DbSetDataQuery built straight on the DbSet and over one
        // handed out by the context; the first run removes everything it adds, so the second run
        // starts from an empty table again.
        await ReadAndChange(db, new DbSetDataQuery<Item, int>(db.Items));
        await ReadAndChange(db, ((IDbContext)db).GetDbSetDataQuery<Item, int>());
    }

    [Fact]
    public async Task AddRangeAsync_adds_entities_whose_ids_an_async_generator_reads_through_the_context()
    {
        using var db = TestDb.Fresh<SequencedStore>();
        await ((IDbContext)db).GetDbSetDataQuery<Item, int>().AddRangeAsync([new Item { Name = "a" }, new Item { Name = "b" }]);
        db.SaveChanges();
        // The ids come from the generator that AddRangeAsync awaits: a, first in the list, gets 1
        // and b gets 2.
        Assert.Equal([1, 2], db.Set<Item>().OrderBy(x => x.Name).Select(x => x.Id));
    }

    static async Task ReadAndChange(Microsoft.EntityFrameworkCore.DbContext db, DbSetDataQuery<Item, int> query)
    {
        // One item goes in through each of AddRange, AddRangeAsync and AddAsync, and the single
        // SaveChanges writes all three.
        query.AddRange([new Item { Name = "c" }]);
        await query.AddRangeAsync([new Item { Name = "b" }]);
        await query.AddAsync(new Item { Name = "a" });
        db.SaveChanges();
        db.ChangeTracker.Clear();

        int id = query.FirstOrDefault(x => x.Name == "a").Id;
        Assert.Equal("a", query.Find(id).Name);
        Assert.Equal("a", query.SingleOrDefault(x => x.Id == id).Name);
        Assert.Equal("a", (await query.SingleOrDefaultAsync(x => x.Id == id)).Name);
        Assert.Equal("a", (await query.FirstOrDefaultAsync(x => x.Id == id)).Name);
        Assert.Equal((3, 3), (query.Count(), await query.CountAsync()));
        Assert.Equal((true, true, false), (query.Exists(x => x.Name == "c"), await query.ExistsAsync(x => x.Name == "c"), await query.ExistsAsync(x => x.Name == "z")));
        Assert.Equal(["b"], query.Where(x => x.Name == "b").Select(x => x.Name));
        Assert.Equal(["c", "b", "a"], query.OrderByDescending(x => x.Name).Select(x => x.Name));

        var items = query.OrderBy(x => x.Name).ToArray();
        Assert.Equal("a", (await query.FindAsync(id)).Name);
        // Clearing detaches the loaded items, so the updates below must attach them as modified.
        db.ChangeTracker.Clear();
        foreach (var item in items)
            item.Name += "2";
        await query.UpdateAsync(items[0]);
        query.UpdateRange([items[1]]);
        await query.UpdateRangeAsync([items[2]]);
        db.SaveChanges();
        Assert.Equal(["a2", "b2", "c2"], query.AsQueryable().OrderBy(x => x.Name).Select(x => x.Name));

        await query.RemoveAsync(items[0]);
        query.RemoveRange([items[1]]);
        await query.RemoveRangeAsync([items[2]]);
        db.SaveChanges();
        Assert.Equal(0, query.Count());
    }

    static void Save(Microsoft.EntityFrameworkCore.DbContext db, string name)
    {
        db.Add(new Item { Name = name });
        db.SaveChanges();
    }
}
