using AutoMapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// A test on its own in-memory SQLite database, open for the test and seeded with items a (30), b (20) and c (40).
/// </summary>
public abstract class DatabaseTest : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database lives only while this connection stays open, so it stays open
    /// until Dispose.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");

    protected DatabaseTest()
    {
        _connection.Open();
        // The context shares the open connection, so EnsureCreated, the seed and every test see
        // one database.
        Db = new TestDbContext(new DbContextOptionsBuilder<TestDbContext>().UseSqlite(_connection).Options);
        Db.Database.EnsureCreated();
        Db.Categories.Add(new Category { Id = "tools", Name = "Tools" });
        Db.Items.AddRange(
            new Item { Id = "a", Name = "alpha", Age = 30, CategoryId = "tools" },
            new Item { Id = "b", Name = "beta", Age = 20 },
            new Item { Id = "c", Name = "gamma", Age = 40 });
        Db.SaveChanges();
        // Tests start with nothing tracked, so a test that loads or attaches an item never meets a
        // seeded copy.
        Db.ChangeTracker.Clear();
    }

    protected TestDbContext Db { get; }

    /// <summary>
    /// Category maps to itself so the category repository can return entities as models.
    /// </summary>
    protected static IMapper Mapper { get; } = new MapperConfiguration(c => { c.CreateMap<Item, ItemModel>(); c.CreateMap<Category, Category>(); }).CreateMapper();

    /// <summary>
    /// The default age of 50 is above every seeded age.
    /// </summary>
    protected static Item NewItem(string id, int age = 50) => new() { Id = id, Name = id, Age = age };

    /// <summary>
    /// Ids of the items stored, soft deleted ones included, read past the change tracker.
    /// </summary>
    protected string[] StoredIds() => Db.Items.AsNoTracking().OrderBy(x => x.Id).Select(x => x.Id).ToArray();

    /// <summary>
    /// Runs a transaction that adds d through the context and e through the repository, then one that adds f and throws: only d and e stay.
    /// </summary>
    protected async Task AssertTransactionCommitsAndRollsBack(Func<Func<TestDbContext, Task>, Task> transactionAsync, Func<Item, Task> createAsync)
    {
        await transactionAsync(async db => { db.Items.Add(NewItem("d")); await db.SaveChangesAsync(); await createAsync(NewItem("e")); });
        await Assert.ThrowsAsync<InvalidOperationException>(() => transactionAsync(async db =>
        {
            db.Items.Add(NewItem("f"));
            await db.SaveChangesAsync();
            throw new InvalidOperationException();
        }));

        Assert.Equal(["a", "b", "c", "d", "e"], StoredIds());
    }

    public void Dispose()
    {
        // The context goes before the connection it uses.
        Db.Dispose();
        _connection.Dispose();
        GC.SuppressFinalize(this);
    }
}
