/*
 * Drives every repository variant against Item. It covers the read repository's paging, filtering,
 * ordering, projections, predicates and multi-set queries; keyed reads and reads that see
 * soft-deleted rows; and the create, update and delete repositories in plain, keyed and deletable
 * forms. Seeded data holds items a, b, c and d, with c and d Large, a and b Small, and tags on
 * three of them. Each write test clears the change tracker before loading, so the repositories
 * receive untracked entities. Counts from SaveChangesAsync show how many rows each step wrote.
 */
using Melrinix.X.Common.Core.Repositories;
using Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;
using Microsoft.EntityFrameworkCore;
using static Melrinix.X.Common.Infrastructure.EFCoreAdapter.Tests.TestDb;
using URepository = Melrinix.X.Common.Infrastructure.Repositories;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Tests;

public class RepositoryTests
{
    [Fact]
    public async Task RRepository_reads_pages_filtered_ordered_and_as_fields()
    {
        using var db = TestDb.Seeded();
        var repository = new RRepository<Item>(db);
        Assert.Equal(4, repository.GetQueryable().Count());
        Assert.Equal(2, repository.GetQueryable(x => x.Size == Size.Large).Count());
        // Updated rows move to the end of the table, so only paging in id order reads b, d, a, c.
        db.Items.Where(x => x.Name == "b" || x.Name == "d").ExecuteUpdate(s => s.SetProperty(x => x.Code, "x"));
        // Skipping the first id leaves d, a and c.
        Assert.Equal(["d", "a", "c"], Names(await repository.GetAsync(1)));
        // Large items in id order are d and c, and skipping one leaves c.
        Assert.Equal(["c"], Names(await repository.GetFilteredAsync(x => x.Size == Size.Large, 1)));
        // A filtered queryable can stand in for the predicate: small items in id order are b and
        // a.
        Assert.Equal(["b", "a"], Names(await repository.GetFilteredAsync(repository.GetQueryable(x => x.Size == Size.Small), 0)));
        // By name the order is a, b, c, d, so offset 1 and limit 2 give b, c; descending it is d,
        // c, b, a, which gives c, b.
        Assert.Equal(["b", "c"], Names(await repository.GetOrderedAsync(x => x.Name, 1, 2)));
        Assert.Equal(["c", "b"], Names(await repository.GetOrderedDescendinglyAsync(x => x.Name, 1, 2)));
        // Large items are c, d by name and d, c by name descending, so skipping one leaves d and
        // then c.
        Assert.Equal(["d"], Names(await repository.GetFilteredAndOrderedAsync(x => x.Size == Size.Large, x => x.Name, 1)));
        Assert.Equal(["c"], Names(await repository.GetFilteredAndOrderedDescendinglyAsync(x => x.Size == Size.Large, x => x.Name, 1)));

        // The field variants take a projection first and page the same way, returning names rather
        // than items.
        Assert.Equal(["d", "a", "c"], await repository.GetFieldsAsync(x => x.Name, 1));
        Assert.Equal(["d"], await repository.GetFieldsFilteredAsync(x => x.Name, x => x.Size == Size.Large, 0, 1));
        Assert.Equal(["b", "c"], await repository.GetFieldsOrderedAsync(x => x.Name, x => x.Name, 1, 2));
        Assert.Equal(["c", "b"], await repository.GetFieldsOrderedDescendinglyAsync(x => x.Name, x => x.Name, 1, 2));
        Assert.Equal(["d"], await repository.GetFieldsFilteredAndOrderedAsync(x => x.Name, x => x.Size == Size.Large, x => x.Name, 1));
        Assert.Equal(["c"], await repository.GetFieldsFilteredAndOrderedDescendinglyAsync(x => x.Name, x => x.Size == Size.Large, x => x.Name, 1));
        // With a predicate and no paging, GetFieldsAsync returns one value, the Size of d, instead
        // of a list.
        Assert.Equal(Size.Large, await repository.GetFieldsAsync(x => x.Size, x => x.Name == "d"));
    }

    [Fact]
    public async Task RRepository_answers_predicates_and_finds_the_first_match()
    {
        using var db = TestDb.Seeded();
        var repository = new RRepository<Item>(db);
        Assert.Equal((true, false), (await repository.AnyAsync(x => x.Name == "a"), await repository.AnyAsync(x => x.Name == "z")));
        Assert.Equal(2, await repository.CountAsync(x => x.Size == Size.Large));
        // FindAsync over a queryable returns its first row; by name with one skipped, that is b.
        Assert.Equal("b", (await repository.FindAsync(repository.GetQueryable().OrderBy(x => x.Name).Skip(1)))!.Name);
        Assert.Equal("c", (await repository.FindAsync(x => x.Name == "c"))!.Name);
        // No match gives null rather than an exception.
        Assert.Null(await repository.FirstOrDefaultAsync(x => x.Name == "z"));
    }

    [Fact]
    public async Task RRepository_joins_two_to_five_sets_and_sets_by_type()
    {
        using var db = TestDb.Seeded();
        var repository = new RRepository<Item>(db);
        // Four items and three tags: each set is counted into a digit of its own.
        Assert.Equal(new[] { 43 }, await repository.GetAsync<int, Tag>((i, t) => i.Take(1).Select(_ => i.Count() * 10 + t.Count())));
        Assert.Equal(new[] { 434 }, await repository.GetAsync<int, Tag, Item>((i, t, i3) => i.Take(1).Select(_ => i.Count() * 100 + t.Count() * 10 + i3.Count())));
        Assert.Equal(new[] { 4343 }, await repository.GetAsync<int, Tag, Item, Tag>((i, t, i3, t4)
            => i.Take(1).Select(_ => i.Count() * 1000 + t.Count() * 100 + i3.Count() * 10 + t4.Count())));
        Assert.Equal(new[] { 43434 }, await repository.GetAsync<int, Tag, Item, Tag, Item>((i, t, i3, t4, i5)
            => i.Take(1).Select(_ => i.Count() * 10000 + t.Count() * 1000 + i3.Count() * 100 + t4.Count() * 10 + i5.Count())));
        // The second argument resolves a set from a type, and its result is cast to
        // IQueryable<Tag> to join tags to items by ItemId.
        Assert.Equal(["B", "C", "D"], await repository.GetAsync((items, set)
            => from i in items join t in (IQueryable<Tag>)set(typeof(Tag)) on i.Id equals t.ItemId orderby t.Label select t.Label));
    }

    [Fact]
    public async Task Keyed_reads_find_by_id_and_deletable_reads_keep_deleted_items_in_id_order()
    {
        using var db = TestDb.Seeded();
        var first = db.Items.OrderBy(x => x.Id).First();
        Assert.Equal(first.Name, (await new RRepository<Item, int>(db).FindAsync(first.Id))!.Name);

        // Soft-deleting the first item moves its row to the end of the table.
        db.ChangeTracker.Clear();
        first.Delete();
        // first is detached by the clear, so Update attaches it and writes DeletedAt.
        db.Update(first);
        db.SaveChanges();
        db.ChangeTracker.Clear();
        var repository = new RRepositoryOfDeletable<Item, int>(db);
        // The soft-deleted row is still found, now with DeletedAt set.
        Assert.NotNull((await repository.FindEvenIfDeletedAsync(first.Id)).DeletedAt);
        string[] byId = db.Items.OrderBy(x => x.Id).Select(x => x.Name).ToArray();
        // Id order is unchanged: the deleted item still sorts first by id.
        Assert.Equal(first.Name, byId[0]);
        // GetAllAsync keeps the deleted item and pages in id order even though its row moved;
        // offset 1 and limit 2 give byId[1] and byId[2].
        Assert.Equal(byId, Names(await repository.GetAllAsync(0)));
        Assert.Equal(byId[1..3], Names(await repository.GetAllAsync(1, 2)));
    }

    [Fact]
    public async Task Create_repositories_add_and_save_entities()
    {
        using var db = TestDb.Fresh<Shop>();
        ICRRepository<Item> plain = new CRRepository<Item>(db);
        await plain.AddAsync(new Item { Name = "a" });
        await plain.AddRangeAsync([new Item { Name = "b" }, new Item { Name = "c" }]);
        // Three rows are added here, then two each for the keyed and the deletable repository.
        Assert.Equal(3, await plain.SaveChangesAsync());

        var keyed = new CRRepository<Item, int>(db);
        await keyed.AddAsync(new Item { Name = "d" });
        await keyed.AddRangeAsync([new Item { Name = "e" }]);
        // The cast picks the SaveChangesAsync that ICRRepository<Item, int> redeclares with new.
        Assert.Equal(2, await ((ICRRepository<Item, int>)keyed).SaveChangesAsync());

        var deletable = new CRRepositoryOfDeletable<Item, int>(db);
        await deletable.AddAsync(new Item { Name = "f" });
        await deletable.AddRangeAsync([new Item { Name = "g" }]);
        Assert.Equal(2, await ((ICRRepository<Item, int>)deletable).SaveChangesAsync());
        Assert.Equal(["a", "b", "c", "d", "e", "f", "g"], db.Items.OrderBy(x => x.Name).Select(x => x.Name));
    }

    [Fact]
    public async Task Update_repositories_save_untracked_entities()
    {
        using var db = TestDb.Seeded();
        // Rename loads every item untracked and appends the suffix. It sends the first item
        // through the single update and the rest through the range update, and expects four rows
        // written.
        async Task Rename(string suffix, Func<Item, Task> update, Func<IEnumerable<Item>, Task> updateRange, Func<Task<int>> save)
        {
            db.ChangeTracker.Clear();
            var items = db.Items.OrderBy(x => x.Name).ToArray();
            foreach (var item in items)
                item.Name += suffix;
            await update(items[0]);
            await updateRange(items[1..]);
            Assert.Equal(4, await save());
        }

        IURepository<Item> u = new URepository.URepository<Item>(db);
        await Rename("1", t => u.UpdateAsync(t), ts => u.UpdateRangeAsync(ts), () => u.SaveChangesAsync());
        var uKeyed = new URepository.URepository<Item, int>(db);
        await Rename("2", t => uKeyed.UpdateAsync(t), ts => uKeyed.UpdateRangeAsync(ts), () => ((IURepository<Item, int>)uKeyed).SaveChangesAsync());
        ICRURepository<Item> cru = new CRURepository<Item>(db);
        await Rename("3", t => cru.UpdateAsync(t), ts => cru.UpdateRangeAsync(ts), () => cru.SaveChangesAsync());
        var cruKeyed = new CRURepository<Item, int>(db);
        await Rename("4", t => cruKeyed.UpdateAsync(t), ts => cruKeyed.UpdateRangeAsync(ts), () => ((ICRURepository<Item, int>)cruKeyed).SaveChangesAsync());
        var cruDeletable = new CRURepositoryOfDeletable<Item, int>(db);
        await Rename("5", t => cruDeletable.UpdateAsync(t), ts => cruDeletable.UpdateRangeAsync(ts), () => ((ICRURepository<Item, int>)cruDeletable).SaveChangesAsync());
        // Each of the five repositories appended its digit in turn, so a became a12345.
        Assert.Equal(["a12345", "b12345", "c12345", "d12345"], db.Items.OrderBy(x => x.Name).Select(x => x.Name));
    }

    [Fact]
    public async Task Delete_repositories_soft_delete_once_and_remove_rows()
    {
        using var db = TestDb.Fresh<Shop>();
        // Each call starts on an empty table, since the previous call removed every row.
        async Task DeleteThenRemove(Func<Item, Task> delete, Func<IEnumerable<Item>, Task> deleteRange,
            Func<Item, Task> remove, Func<IEnumerable<Item>, Task> removeRange, Func<Task<int>> save)
        {
            db.AddRange(new Item { Name = "a" }, new Item { Name = "b" }, new Item { Name = "c" });
            db.SaveChanges();
            db.ChangeTracker.Clear();
            var items = db.Items.OrderBy(x => x.Name).ToArray();
            await delete(items[0]);
            await deleteRange(items[1..]);
            Assert.Equal(3, await save());
            var deletedAt = db.Items.OrderBy(x => x.Name).Select(x => x.DeletedAt).ToArray();
            Assert.DoesNotContain(null, deletedAt);

            // Deleting again is expected to leave DeletedAt as it was, so the soft delete stamps a
            // row only once.
            await delete(items[0]);
            await deleteRange(items[1..]);
            await save();
            Assert.Equal(deletedAt, db.Items.OrderBy(x => x.Name).Select(x => x.DeletedAt));

            // Remove deletes the three rows for good, whether soft-deleted or not.
            await remove(items[0]);
            await removeRange(items[1..]);
            Assert.Equal(3, await save());
            Assert.Empty(db.Items);
        }

        IDRepository<Item> d = new DRepository<Item>(db);
        await DeleteThenRemove(t => d.DeleteAsync(t), ts => d.DeleteRangeAsync(ts), t => d.RemoveAsync(t), ts => d.RemoveRangeAsync(ts), () => d.SaveChangesAsync());
        var dKeyed = new DRepository<Item, int>(db);
        await DeleteThenRemove(t => dKeyed.DeleteAsync(t), ts => dKeyed.DeleteRangeAsync(ts), t => dKeyed.RemoveAsync(t),
            ts => dKeyed.RemoveRangeAsync(ts), () => ((IDRepository<Item, int>)dKeyed).SaveChangesAsync());
        ICRUDRepository<Item> crud = new CRUDRepository<Item>(db);
        await DeleteThenRemove(t => crud.DeleteAsync(t), ts => crud.DeleteRangeAsync(ts), t => crud.RemoveAsync(t),
            ts => crud.RemoveRangeAsync(ts), () => crud.SaveChangesAsync());
        var crudKeyed = new CRUDRepository<Item, int>(db);
        await DeleteThenRemove(t => crudKeyed.DeleteAsync(t), ts => crudKeyed.DeleteRangeAsync(ts), t => crudKeyed.RemoveAsync(t),
            ts => crudKeyed.RemoveRangeAsync(ts), () => ((ICRUDRepository<Item, int>)crudKeyed).SaveChangesAsync());
    }
}
