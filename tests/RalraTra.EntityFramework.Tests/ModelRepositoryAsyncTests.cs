/*
 * Tests the mapping RepositoryAsync through two derived repositories, one for items mapped to
 * ItemModel and one for categories, each over the test's own seeded SQLite context and the shared
 * Mapper. Sorting and searching name ItemModel properties as strings, and the tests expect those
 * names to match ignoring case, with unknown names leaving the query unchanged. The delete tests
 * expect items to be soft deleted and hidden from reads, and categories, which have no IsDeleted
 * flag, to be removed.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using RalraTra.Common.Paging;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// Repository.Implementation.RepositoryAsync, mapping items to models, derived as a caller derives it.
/// </summary>
public class ModelRepositoryAsyncTests : DatabaseTest
{
    private sealed class ItemRepository(TestDbContext db, IMapper mapper)
        : RalraTra.EntityFramework.Repository.Implementation.RepositoryAsync<Item, ItemModel, TestDbContext>(db, mapper);

    /// <summary>
    /// Category does not implement ISoftDeletable, so this repository is used to check that
    /// deleting removes its rows.
    /// </summary>
    private sealed class CategoryRepository(TestDbContext db, IMapper mapper)
        : RalraTra.EntityFramework.Repository.Implementation.RepositoryAsync<Category, Category, TestDbContext>(db, mapper);

    private readonly ItemRepository _repository;

    public ModelRepositoryAsyncTests() => _repository = new ItemRepository(Db, Mapper);

    /// <summary>
    /// Lowercase "age" names ItemModel.Age only if names match ignoring case; ascending by age
    /// orders the seed as b (20), a (30), c (40).
    /// </summary>
    private static SortOptions<Item, ItemModel> ByAge(bool ascending = true) => new() { OrderBy = "age", Ascending = ascending };

    [Fact]
    public async Task Get_maps_to_models_filtered_sorted_or_selected()
    {
        // Age >= 30 keeps a and c; descending by age puts c (40, gamma) before a (30, alpha).
        var models = await _repository.GetAsync(include: q => q.Include(x => x.Category!), where: x => x.Age >= 30, sortOptions: ByAge(false));
        Assert.Equal(["gamma", "alpha"], models.Select(x => x.Name));

        // The select lambda builds each model itself, so only the upper-cased Name is filled, in
        // age order beta, alpha, gamma.
        var selected = await _repository.GetAsync(select: x => new ItemModel { Name = x.Name.ToUpper() }, sortOptions: ByAge());
        Assert.Equal(["BETA", "ALPHA", "GAMMA"], selected.Select(x => x.Name));

        // Descending by age gives c, a, b; only a belongs to the tools category, so the projected
        // names are null, Tools, null.
        var categories = await _repository.GetAsync<string?>(include: q => q.Include(x => x.Category!), select: x => x.Category?.Name, sortOptions: ByAge(false));
        Assert.Equal([null, "Tools", null], categories);

        // With no select, the explicit ItemModel type argument gets the items mapped through the
        // Mapper.
        var mapped = await _repository.GetAsync<ItemModel>(sortOptions: ByAge());
        Assert.Equal(["beta", "alpha", "gamma"], mapped.Select(x => x.Name));
    }

    [Fact]
    public async Task Paged_searches_sorts_and_pages_by_model_property_names()
    {
        // Page 2 of size 2 gives offset (2 - 1) * 2 = 2; the age order b, a, c leaves only c,
        // while the total still counts all three.
        var page = await _repository.PagedAsync(pagingOptions: new PagingOptions { Page = 2, PageSize = 2 }, sortOptions: ByAge());
        Assert.Equal("c", Assert.Single(page.Items!).Id);
        Assert.Equal((2, 2, 1, 3), (page.Offset, page.Limit, page.ItemsCount, page.TotalItemsCount));

        // "age" names a non-string property and "NAME" matches Name ignoring case; only gamma
        // contains "mm", so a single hit is expected.
        var search = new SearchOptions<Item, ItemModel> { SearchQuery = "mm", Searchable = ["age", "NAME"] };
        var found = await _repository.PagedAsync(select: x => new ItemModel { Id = x.Id + "!" }, searchOptions: search);
        Assert.Equal("c!", Assert.Single(found.Items!).Id);
        Assert.Equal(1, found.TotalItemsCount);
    }

    [Fact]
    public async Task Finds_one_and_counts()
    {
        Assert.Equal("beta", (await _repository.GetByIdAsync("b"))!.Name);
        Assert.Equal("alpha", (await _repository.GetFirstOrDefaultAsync(x => x.Age == 30))!.Name);
        Assert.Equal("c", (await _repository.GetSingleOrDefaultAsync(x => x.Age > 35))!.Id);
        Assert.Equal(2, await _repository.GetCountAsync(x => x.Age >= 30));
    }

    [Fact]
    public async Task Creates_and_stamps_the_created_date()
    {
        var before = DateTime.UtcNow;
        // The single-item overload returns the created entity; the params overload returns them in
        // the order given.
        var created = await _repository.CreateAsync(NewItem("d"));
        var many = await _repository.CreateAsync(NewItem("e"), NewItem("f"));

        Assert.Equal(("d", 50), (created.Id, created.Age));
        Assert.InRange(created.CreatedDate, before, DateTime.UtcNow);
        Assert.Equal(["e", "f"], many.Select(x => x.Id));
        // The stamped CreatedDate is read back without tracking, so it must have been saved and
        // not only set in memory.
        Assert.Equal(created.CreatedDate, Db.Items.AsNoTracking().Single(x => x.Id == "d").CreatedDate);
        Assert.Equal(["a", "b", "c", "d", "e", "f"], StoredIds());
    }

    [Fact]
    public async Task Updates_and_stamps_the_updated_date_even_while_another_copy_is_tracked()
    {
        // Loading a with tracking first puts a second instance of the same key in play, so
        // UpdateAsync has to succeed despite the tracked copy.
        Assert.NotNull(await _repository.GetFirstOrDefaultAsync(x => x.Id == "a", trackable: true));
        var before = DateTime.UtcNow;
        var updated = await _repository.UpdateAsync(new Item { Id = "a", Name = "changed", Age = 31 });

        Assert.Equal("changed", updated.Name);
        Assert.InRange(updated.UpdatedDate!.Value, before, DateTime.UtcNow);
        Assert.Equal("changed", Db.Items.AsNoTracking().Single(x => x.Id == "a").Name);
    }

    [Fact]
    public Task Transaction_commits_and_rolls_back_when_the_action_throws() =>
        AssertTransactionCommitsAndRollsBack(_repository.TransactionAsync, item => _repository.CreateAsync(item));

    [Fact]
    public async Task Delete_soft_deletes_by_id_condition_and_items_and_lists_leave_them_out()
    {
        // Deleting by id returns the one entity, and deleting by condition returns the list of
        // matches, here only b (age 20).
        Assert.Equal("a", (await _repository.DeleteAsync("a")).Id);
        Assert.Equal("b", Assert.Single(await _repository.DeleteAsync(x => x.Age == 20)).Id);

        // Soft deleted a and b are left out of plain reads, projections, paged totals, counts and
        // lookups by id.
        Assert.Equal(["gamma"], (await _repository.GetAsync()).Select(x => x.Name));
        Assert.Equal(["c"], await _repository.GetAsync(select: x => x.Id));
        Assert.Equal(1, (await _repository.PagedAsync()).TotalItemsCount);
        Assert.Equal(1, await _repository.GetCountAsync());
        Assert.Null(await _repository.GetByIdAsync("a"));
        // Passing getSoftDeleted brings the two marked items back alongside c.
        Assert.Equal(3, (await _repository.GetAsync(getSoftDeleted: true)).Count);
        Assert.Equal(3, (await _repository.PagedAsync(getSoftDeleted: true)).TotalItemsCount);

        // c is read untracked and handed to DeleteAsync as an entity rather than by id or
        // condition.
        var c = Db.Items.AsNoTracking().Single(x => x.Id == "c");
        await _repository.DeleteAsync(c);
        Assert.Empty(await _repository.GetAsync());
        // All three rows are still stored, since StoredIds reads past the soft delete filter.
        Assert.Equal(["a", "b", "c"], StoredIds());
    }

    [Fact]
    public async Task Delete_removes_entities_that_cannot_be_soft_deleted()
    {
        Db.Categories.Add(new Category { Id = "spare", Name = "Spare" });
        Db.SaveChanges();

        // The deleted category is returned, and the row is gone from the table, not just marked.
        var deleted = await new CategoryRepository(Db, Mapper).DeleteAsync(x => x.Id == "spare");
        Assert.Equal("Spare", Assert.Single(deleted).Name);
        Assert.Equal(["tools"], Db.Categories.AsNoTracking().Select(x => x.Id));
    }

    [Fact]
    public async Task Purges_by_id_condition_and_items()
    {
        var c = Db.Items.AsNoTracking().Single(x => x.Id == "c");
        // Purge takes an id, a condition or an entity; an empty StoredIds, which includes soft
        // deleted rows, shows the rows are physically removed.
        Assert.True(await _repository.PurgeAsync("a"));
        Assert.True(await _repository.PurgeAsync(x => x.Age == 20));
        Assert.True(await _repository.PurgeAsync(c));

        Assert.Empty(StoredIds());
    }

    [Fact]
    public async Task Empty_id_deletes_nothing_unknown_id_finds_null_and_a_page_past_the_end_is_empty()
    {
        // An empty id matches nothing: no item is returned or deleted, and PurgeAsync still
        // reports true.
        Assert.Empty(await _repository.DeleteAsync(id: ""));
        Assert.True(await _repository.PurgeAsync(""));
        Assert.Equal(3, (await _repository.GetAsync()).Count);

        Assert.Null(await _repository.GetByIdAsync("zz"));
        Assert.Null(await _repository.GetSingleOrDefaultAsync(x => x.Id == "zz"));

        // Page 5 of size 2 starts at offset (5 - 1) * 2 = 8, past the three items, so the page is
        // empty while the total stays 3.
        var page = await _repository.PagedAsync(pagingOptions: new PagingOptions { Page = 5, PageSize = 2 });
        Assert.Empty(page.Items!);
        Assert.Equal(3, page.TotalItemsCount);
    }

    [Fact]
    public async Task Unknown_or_empty_names_leave_the_query_as_it_is()
    {
        // "categoryId" exists on Item but not on ItemModel, so it names no model property and the
        // result must match an unsorted read.
        var unsorted = await _repository.GetAsync(sortOptions: new SortOptions<Item, ItemModel> { OrderBy = "categoryId", Ascending = false });
        Assert.Equal((await _repository.GetAsync()).Select(x => x.Id), unsorted.Select(x => x.Id));

        // Neither name resolves to a string property of ItemModel, so no filter is applied and all
        // three items are counted.
        var unknown = new SearchOptions<Item, ItemModel> { SearchQuery = "alpha", Searchable = ["nothing", "categoryId"] };
        Assert.Equal(3, (await _repository.PagedAsync(searchOptions: unknown)).TotalItemsCount);

        // Empty search text leaves the query unfiltered even though "name" is a valid property.
        var empty = new SearchOptions<Item, ItemModel> { SearchQuery = "", Searchable = ["name"] };
        Assert.Equal(3, (await _repository.PagedAsync(searchOptions: empty)).TotalItemsCount);
    }
}
