/*
 * Tests the V2 RepositoryAsync on the seeded items a (alpha, 30, tools), b (beta, 20) and c
 * (gamma, 40). Ordering here takes a key lambda with an OrderDirection instead of a property name,
 * and projections are passed as select lambdas. Soft delete and hard delete are tested apart: soft
 * deleted rows stay stored but vanish from every read unless getSoftDeleted is set, while hard
 * deletes remove rows.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using RalraTra.Common.Paging;
using RalraTra.Primitives.Types.Models;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// Repository.V2.Implementation.RepositoryAsync, derived as a caller derives it.
/// </summary>
public class RepositoryAsyncTests : DatabaseTest
{
    private sealed class ItemRepository(TestDbContext db, IMapper mapper)
        : RalraTra.EntityFramework.Repository.V2.Implementation.RepositoryAsync<Item, TestDbContext>(db, mapper);

    private readonly ItemRepository _repository;

    public RepositoryAsyncTests() => _repository = new ItemRepository(Db, Mapper);

    [Fact]
    public async Task Get_filters_includes_projects_and_orders()
    {
        // Age >= 20 keeps all three; descending by age gives c, a, b, and a null category name
        // interpolates as empty, hence "gamma:".
        var projected = await _repository.GetAsync(
            include: q => q.Include(x => x.Category!),
            where: x => x.Age >= 20,
            select: x => $"{x.Name}:{x.Category?.Name}",
            orderBy: x => x.Age,
            orderDirection: OrderDirection.Descending);
        Assert.Equal(["gamma:", "alpha:Tools", "beta:"], projected);

        // Ordering by name, alpha, beta, gamma, yields ids a, b, c.
        var typed = await _repository.GetAsync<Item>(orderBy: x => x.Name);
        Assert.Equal(["a", "b", "c"], typed.Select(x => x.Id));
    }

    [Fact]
    public async Task Paged_takes_an_ordered_page_and_counts_all_matches()
    {
        // Ordered by age the items are b, a, c; offset 1 with limit 1 takes just a, while the
        // total counts all three.
        var page = await _repository.PagedAsync(select: x => x.Id, pagingOptions: new PagingOptions { Offset = 1, Limit = 1 }, orderBy: x => x.Age);
        Assert.Equal(["a"], page.Items!);
        Assert.Equal((1, 1, 1, 3), (page.Offset, page.Limit, page.ItemsCount, page.TotalItemsCount));

        // Age > 20 leaves a and c; descending puts c first, and the total counts only those two
        // matches.
        var typed = await _repository.PagedAsync<Item>(where: x => x.Age > 20, orderBy: x => x.Age, orderDirection: OrderDirection.Descending);
        Assert.Equal(["c", "a"], typed.Items!.Select(x => x.Id));
        Assert.Equal(2, typed.TotalItemsCount);

        // An offset with no limit takes every remaining item after skipping b, so a and c are
        // returned.
        var rest = await _repository.PagedAsync(select: x => x.Id, pagingOptions: new PagingOptions { Offset = 1 }, orderBy: x => x.Age);
        Assert.Equal(["a", "c"], rest.Items!);
    }

    [Fact]
    public async Task Finds_one_and_counts()
    {
        Assert.Equal("beta", (await _repository.GetByIdAsync("b"))!.Name);
        Assert.Equal("alpha", (await _repository.GetFirstOrDefaultAsync(x => x.Age == 30))!.Name);
        Assert.Equal("c", (await _repository.GetSingleOrDefaultAsync(x => x.Age > 35))!.Id);
        Assert.Equal(2, await _repository.GetCountAsync(x => x.Age >= 30));
        // GetQueryable exposes the unfiltered seed set for further querying; all three items are
        // counted.
        Assert.Equal(3, await _repository.GetQueryable().CountAsync());
    }

    [Fact]
    public async Task Creates()
    {
        await _repository.CreateAsync(NewItem("d"), NewItem("e"));

        Assert.Equal(["a", "b", "c", "d", "e"], StoredIds());
    }

    [Fact]
    public async Task Updates_even_while_another_copy_is_tracked()
    {
        // A tracked copy of a is loaded first, so the update must cope with two instances sharing
        // one key.
        Assert.NotNull(await _repository.GetFirstOrDefaultAsync(x => x.Id == "a", trackable: true));
        await _repository.UpdateAsync(new Item { Id = "a", Name = "changed", Age = 31 });

        Assert.Equal("changed", Db.Items.AsNoTracking().Single(x => x.Id == "a").Name);
    }

    [Fact]
    public Task Transaction_commits_and_rolls_back_when_the_action_throws() =>
        AssertTransactionCommitsAndRollsBack(_repository.TransactionAsync, item => _repository.CreateAsync(item));

    [Fact]
    public async Task Soft_deletes_by_id_condition_and_items()
    {
        // c is fetched before any delete so it can be passed as an entity after a and b are soft
        // deleted.
        var c = (await _repository.GetByIdAsync("c"))!;
        await _repository.SoftDeleteAsync("a");
        await _repository.SoftDeleteAsync(x => x.Age == 20);
        await _repository.SoftDeleteAsync(c);

        Assert.Empty(await _repository.GetAsync());
        Assert.Equal(0, (await _repository.PagedAsync()).TotalItemsCount);
        Assert.Null(await _repository.GetByIdAsync("a"));
        // Even with no predicate, the first item is null, so the soft delete filter applies to
        // every lookup.
        Assert.Null(await _repository.GetFirstOrDefaultAsync());
        Assert.Null(await _repository.GetFirstOrDefaultAsync(x => x.Id == "a"));
        Assert.Null(await _repository.GetSingleOrDefaultAsync(x => x.Id == "a"));
        Assert.Equal(0, await _repository.GetCountAsync());
        Assert.Equal(3, (await _repository.GetAsync(getSoftDeleted: true)).Count);
        // The rows remain stored; only their flag changed.
        Assert.Equal(["a", "b", "c"], StoredIds());
    }

    [Fact]
    public async Task Deletes_by_id_condition_and_items()
    {
        var c = (await _repository.GetByIdAsync("c"))!;
        await _repository.DeleteAsync("a");
        await _repository.DeleteAsync(x => x.Age == 20);
        await _repository.DeleteAsync(c);

        // StoredIds includes soft deleted rows, so an empty result proves the rows were removed.
        Assert.Empty(StoredIds());
    }

    [Fact]
    public async Task Empty_id_deletes_nothing_unknown_id_finds_null_and_a_page_past_the_end_is_empty()
    {
        // Empty ids match no item, so neither delete removes or marks anything.
        await _repository.SoftDeleteAsync("");
        await _repository.DeleteAsync("");
        Assert.Equal(3, (await _repository.GetAsync()).Count);

        Assert.Null(await _repository.GetByIdAsync("zz"));
        Assert.Null(await _repository.GetSingleOrDefaultAsync(x => x.Id == "zz"));

        // Offset 10 lies past the three items, so the page is empty while the total still counts
        // them.
        var page = await _repository.PagedAsync(pagingOptions: new PagingOptions { Offset = 10, Limit = 5 });
        Assert.Empty(page.Items!);
        Assert.Equal(3, page.TotalItemsCount);
    }
}
