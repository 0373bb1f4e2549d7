/*
 * Defines two query objects over Item and checks how the paging helpers and the read repository
 * use them against seeded data in which b, c and d carry tags. TaggedQuery filters through another
 * set of the context and sorts by name descending. NameQuery filters without the context. Both
 * take Offset and Limit from their base.
 */
using static Melrinix.X.Common.Infrastructure.EFCoreAdapter.Tests.TestDb;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Tests;

/// <summary>
/// Keeps the items that have a tag, through the context, and sorts them by name, last first.
/// </summary>
public class TaggedQuery : Dtos.Queries.GetQuery<Item>
{
    public override IQueryable<Item> GetFiltered(IQueryable<Item> queryable, XDbContext dbContext)
        => queryable.Where(x => dbContext.Set<Tag>().Any(t => t.ItemId == x.Id));

    public override IQueryable<Item> GetSorted(IQueryable<Item> queryable) => queryable.OrderByDescending(x => x.Name);
}

/// <summary>
/// Keeps the items of one name, without the context.
/// </summary>
public class NameQuery : Core.DTOs.Queries.GetQuery<Item>
{
    public string Name = "";

    public override IQueryable<Item> GetFiltered(IQueryable<Item> queryable) => queryable.Where(x => x.Name == Name);
}

public class QueryTests
{
    [Fact]
    public async Task GetSkippedAsync_pages_by_offset_and_limit_by_a_query_object_and_by_a_modifier()
    {
        using var db = TestDb.Seeded();
        var byName = db.Items.OrderBy(x => x.Name);
        Assert.Equal(["b", "c"], Names(await byName.GetSkippedAsync(1, 2)));
        Assert.Equal(["b", "c", "d"], Names(await byName.GetSkippedAsync(1)));
        // Only the paging of the query object is applied: its empty Name would match nothing, yet
        // c and d come back after two are skipped.
        Assert.Equal(["c", "d"], Names(await byName.GetSkippedAsync(new NameQuery { Offset = 2 })));
        Assert.Equal(["b"], Names(await byName.GetSkippedAsync(new NameQuery { Offset = 1, Limit = 1 })));
        // The modifier gets the ordered query; the large items are c and d, and skipping one
        // leaves d.
        Assert.Equal(["d"], Names(await byName.GetSkippedAsync(x => x.Where(i => i.Size == Size.Large).Skip(1))));
    }

    [Fact]
    public async Task Query_objects_filter_sort_and_page_through_the_repository()
    {
        using var db = TestDb.Seeded();
        var repository = new Repositories.RRepository<Item>(db);
        var tagged = new TaggedQuery { Offset = 1, Limit = 1 };
        // Tagged items sorted descending are d, c, b, and offset 1 with limit 1 leaves c.
        Assert.Equal(["c"], Names(await repository.GetAsync(tagged)));
        // Counting, GetQueryable and GetFieldsAsync apply the filter but not the paging, so all
        // three tagged items count.
        Assert.Equal(3, await repository.CountAsync(tagged));
        Assert.Equal(3, repository.GetQueryable(tagged).Count());
        Assert.True(await repository.AnyAsync(tagged));
        Assert.Equal(["d", "c", "b"], await repository.GetFieldsAsync(x => x.Name, tagged));

        var named = new NameQuery { Name = "a" };
        Assert.Equal(["a"], Names(await repository.GetAsync(named)));
        Assert.Equal(1, await repository.CountAsync(named));
        Assert.Equal(1, repository.GetQueryable(named).Count());
        Assert.False(await repository.AnyAsync(new NameQuery { Name = "z" }));
        Assert.Equal(["a"], await repository.GetFieldsAsync(x => x.Name, named));
    }
}
