/*
 * Runs the inherited repository checks against the concrete Repository class, subclassed for Item
 * and built on the fixture's Db. xUnit creates a new instance for each test, so each test gets its
 * own repository.
 */
using RalraTra.EntityFramework.Repository.V2.Interfaces;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// Repository.Implementation.Repository, derived as a caller derives it.
/// </summary>
public class RepositoryTests : RepositoryContractTests
{
    private sealed class ItemRepository(TestDbContext db)
        : RalraTra.EntityFramework.Repository.Implementation.Repository<Item, TestDbContext>(db);

    public RepositoryTests() => Repository = new ItemRepository(Db);

    protected override IRepository<Item, TestDbContext> Repository { get; }

    [Fact]
    public void No_match_finds_null() => Assert.Null(Repository.GetSingleOrDefault(x => x.Id == "zz"));
}
