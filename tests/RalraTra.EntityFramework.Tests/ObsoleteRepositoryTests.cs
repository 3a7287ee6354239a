using RalraTra.EntityFramework.Repository.V2.Interfaces;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// The obsolete Repository.V2.Implementation.Repository, derived as a caller derives it.
/// </summary>
public class ObsoleteRepositoryTests : RepositoryContractTests
{
    /// <summary>
    /// Derived the way a caller would derive it, so the contract tests exercise the obsolete base
    /// exactly as production code reaches it.
    /// </summary>
    private sealed class ItemRepository(TestDbContext db)
        : RalraTra.EntityFramework.Repository.V2.Implementation.Repository<Item, TestDbContext>(db);

    /// <summary>
    /// Built per test instance so the repository shares this test's Db and sees its seeded rows.
    /// </summary>
    public ObsoleteRepositoryTests() => Repository = new ItemRepository(Db);

    protected override IRepository<Item, TestDbContext> Repository { get; }
}
