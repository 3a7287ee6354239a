/*
 * Holds tests written once against IRepository, which a derived class runs by supplying its own
 * implementation in Repository. Most tests call the synchronous and asynchronous forms of the same
 * operation together and then read the database past the change tracker through StoredIds. Item
 * order is never given to Get or Paged here, so results are sorted before comparing or are checked
 * by count. The seed is a (alpha, 30, tools), b (beta, 20) and c (gamma, 40).
 */
using Microsoft.EntityFrameworkCore;
using RalraTra.Common.Paging;
using RalraTra.EntityFramework.Repository.V2.Interfaces;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// The jobs of IRepository, run against each of its two implementations.
/// </summary>
public abstract class RepositoryContractTests : DatabaseTest
{
    /// <summary>
    /// Set by the derived class's constructor over the same Db the base class seeded, so direct
    /// context reads see the repository's writes.
    /// </summary>
    protected abstract IRepository<Item, TestDbContext> Repository { get; }

    [Fact]
    public async Task Get_filters_includes_and_selects()
    {
        // The select builds a new Item with an upper-cased id and keeps the included Category,
        // checked below for A.
        var items = Repository.Get(
            include: q => q.Include(x => x.Category!),
            where: x => x.Age >= 30,
            select: x => new Item { Id = x.Id.ToUpper(), Category = x.Category });
        // No order was requested, so the ids are sorted before comparing.
        Assert.Equal(["A", "C"], items.Select(x => x.Id).Order());
        Assert.Equal("Tools", items.Single(x => x.Id == "A").Category!.Name);

        var young = await Repository.GetAsync(where: x => x.Age < 30, select: x => new Item { Id = x.Id + "!" });
        Assert.Equal("b!", Assert.Single(young).Id);
    }

    [Fact]
    public async Task Paged_takes_a_page_and_counts_all_matches()
    {
        // Offset 1 and limit 1 over three items give one item; the total still counts three.
        var page = Repository.Paged(pagingOptions: new PagingOptions { Offset = 1, Limit = 1 });
        Assert.Equal((1, 1, 1, 3), (page.Offset, page.Limit, page.ItemsCount, page.TotalItemsCount));
        Assert.Single(page.Items!);

        var filtered = await Repository.PagedAsync(where: x => x.Age >= 30, pagingOptions: new PagingOptions { Offset = 0, Limit = 5 });
        Assert.Equal(["a", "c"], filtered.Items!.Select(x => x.Id).Order());
        Assert.Equal(2, filtered.TotalItemsCount);

        // With only an offset, both forms return every item after the first, here two.
        Assert.Equal(2, Repository.Paged(pagingOptions: new PagingOptions { Offset = 1 }).Items!.Count());
        Assert.Equal(2, (await Repository.PagedAsync(pagingOptions: new PagingOptions { Offset = 1 })).Items!.Count());
    }

    [Fact]
    public async Task Finds_one_and_counts()
    {
        Assert.Equal("beta", Repository.GetById("b")!.Name);
        Assert.Equal("gamma", (await Repository.GetByIdAsync("c"))!.Name);
        Assert.Equal("alpha", Repository.GetFirstOrDefault(x => x.Age == 30)!.Name);
        Assert.Equal("a", (await Repository.GetFirstOrDefaultAsync(x => x.Name == "alpha"))!.Id);
        Assert.Equal("c", Repository.GetSingleOrDefault(x => x.Age > 35)!.Id);
        Assert.Equal("b", (await Repository.GetSingleOrDefaultAsync(x => x.Age < 25))!.Id);
        Assert.Equal(2, Repository.GetCount(x => x.Age >= 30));
        Assert.Equal(3, await Repository.GetCountAsync());
    }

    [Fact]
    public async Task Creates()
    {
        Repository.Create(NewItem("d"));
        await Repository.CreateAsync(NewItem("e"), NewItem("f"));

        Assert.Equal(["a", "b", "c", "d", "e", "f"], StoredIds());
    }

    [Fact]
    public async Task Updates_even_while_another_copy_is_tracked()
    {
        // A tracked copy of a is loaded first, so Update must succeed with another instance of the
        // same key.
        Assert.NotNull(Repository.GetFirstOrDefault(x => x.Id == "a", trackable: true));
        Repository.Update(new Item { Id = "a", Name = "changed", Age = 31 });
        await Repository.UpdateAsync(new Item { Id = "b", Name = "also changed", Age = 21 });

        // Ordered by id, a then b, both updated names are stored while c is left out.
        Assert.Equal(["changed", "also changed"], Db.Items.AsNoTracking().Where(x => x.Id != "c").OrderBy(x => x.Id).Select(x => x.Name));
    }

    [Fact]
    public async Task Transaction_commits_and_rolls_back_when_the_action_throws()
    {
        // The shared helper leaves d and e committed and f rolled back before the synchronous
        // transactions run.
        await AssertTransactionCommitsAndRollsBack(Repository.TransactionAsync, item => Repository.CreateAsync(item));

        // g is saved through the context and a hard deleted through the repository inside one
        // committed transaction.
        Repository.Transaction(() => { Db.Items.Add(NewItem("g")); Db.SaveChanges(); Repository.Delete("a"); });
        // h is created and the action then throws, so h must be rolled back and the exception must
        // reach the caller.
        Assert.Throws<InvalidOperationException>(() => Repository.Transaction(() =>
        {
            Repository.Create(NewItem("h"));
            throw new InvalidOperationException();
        }));

        // a is gone, f and h were rolled back, and d, e and g stay.
        Assert.Equal(["b", "c", "d", "e", "g"], StoredIds());
    }

    [Fact]
    public async Task Soft_deletes_by_id_condition_and_items()
    {
        // c is read before the deletes so it can later be passed as an entity.
        var c = Repository.GetById("c")!;
        Repository.SoftDelete("a");
        await Repository.SoftDeleteAsync(x => x.Age == 20);
        await Repository.SoftDeleteAsync(c);

        Assert.Empty(Repository.Get());
        Assert.Empty(await Repository.GetAsync());
        // GetQueryable also leaves out soft deleted rows, as do the lists, counts and paged totals
        // that follow.
        Assert.Empty(Repository.GetQueryable());
        Assert.Null(Repository.GetById("a"));
        Assert.Equal(0, Repository.Paged().TotalItemsCount);
        Assert.Equal(0, Repository.GetCount());
        Assert.Equal(0, await Repository.GetCountAsync());
        // getSoftDeleted brings all three back, and StoredIds confirms the rows are still stored.
        Assert.Equal(3, Repository.Get(getSoftDeleted: true).Count);
        Assert.Equal(3, (await Repository.PagedAsync(getSoftDeleted: true)).TotalItemsCount);
        Assert.Equal(["a", "b", "c"], StoredIds());
    }

    [Fact]
    public async Task Deletes_by_id_condition_and_items()
    {
        var c = Repository.GetById("c")!;
        Repository.Delete("a");
        await Repository.DeleteAsync(x => x.Age == 20);
        Repository.Delete(c);

        // StoredIds reads soft deleted rows too, so an empty result means each delete form removed
        // its row.
        Assert.Empty(StoredIds());
    }

    [Fact]
    public async Task Empty_id_or_items_delete_nothing_unknown_id_finds_null_and_a_page_past_the_end_is_empty()
    {
        // Empty ids and empty arrays must delete nothing, in either form, leaving all three items
        // readable.
        Repository.SoftDelete("");
        await Repository.SoftDeleteAsync("");
        Repository.Delete("");
        Repository.Delete(Array.Empty<Item>());
        await Repository.DeleteAsync(Array.Empty<Item>());
        Assert.Equal(3, Repository.Get().Count);

        Assert.Null(Repository.GetById("zz"));
        Assert.Null(await Repository.GetByIdAsync("zz"));
        Assert.Null(Repository.GetFirstOrDefault(x => x.Id == "zz"));

        // Offset 10 is past the three items, so the page is empty while the total still reports 3.
        var page = await Repository.PagedAsync(pagingOptions: new PagingOptions { Offset = 10, Limit = 5 });
        Assert.Empty(page.Items!);
        Assert.Equal(3, page.TotalItemsCount);
    }
}
