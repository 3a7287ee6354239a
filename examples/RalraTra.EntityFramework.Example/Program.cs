// One short caller of RalraTra.EntityFramework: a repository of products on an in-memory SQLite database.
using AutoMapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RalraTra.Common.Paging;
using RalraTra.EntityFramework.Repository.Implementation;
using RalraTra.Primitives.Types.Interfaces;

// An in-memory SQLite database exists only while its connection stays open, so the connection is
// opened here and handed to the context rather than a connection string.
using var connection = new SqliteConnection("DataSource=:memory:");
connection.Open();
using var db = new ShopContext(new DbContextOptionsBuilder<ShopContext>().UseSqlite(connection).Options);
// With no migrations, EnsureCreated builds the Products table from the context's model.
db.Database.EnsureCreated();
// Product and ProductModel share the property names Id, Name and Price, so this map needs no
// member configuration.
var mapper = new MapperConfiguration(c => c.CreateMap<Product, ProductModel>()).CreateMapper();
var products = new ProductRepository(db, mapper);

await products.CreateAsync(
    new Product { Id = "1", Name = "Green tea", Price = 4.5 },
    new Product { Id = "2", Name = "Black tea", Price = 3.9 },
    new Product { Id = "3", Name = "Mint tea", Price = 5.2 },
    new Product { Id = "4", Name = "Coffee", Price = 7.2 });

var page = await products.PagedAsync(
    pagingOptions: new PagingOptions { Page = 1, PageSize = 2 },
    searchOptions: new SearchOptions<Product, ProductModel> { SearchQuery = "tea", Searchable = ["name"] },
    sortOptions: new SortOptions<Product, ProductModel> { OrderBy = "price", Ascending = false });
Console.WriteLine($"Page 1 of the products named \"tea\", dearest first: {page.ItemsCount} of {page.TotalItemsCount}");
// Items is declared nullable, hence the null-forgiving operator.
foreach (var product in page.Items!)
{
    Console.WriteLine($"  {product.Name} {product.Price:0.00}");
}

// Product implements ISoftDeletable, and the next message reports this delete as soft, before the
// same Id "3" is purged below.
var deleted = await products.DeleteAsync("3");
var left = await products.GetAsync(sortOptions: new SortOptions<Product, ProductModel> { OrderBy = "name" });
Console.WriteLine($"Soft deleted {deleted.Name}; the list now holds: {string.Join(", ", left.Select(x => x.Name))}");

await products.PurgeAsync("3");
// The count is taken after the purge, so it reports what is still stored.
Console.WriteLine($"Purged {deleted.Name}; products stored: {await products.GetCountAsync()}");

/// <summary>
/// Product entity.
/// </summary>
public class Product : IEntity, ISoftDeletable, IAuditable
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public double Price { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? UpdatedDate { get; set; }
}

/// <summary>
/// Product as callers see it.
/// </summary>
public class ProductModel
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public double Price { get; set; }
}

/// <summary>
/// Shop database context.
/// </summary>
public class ShopContext(DbContextOptions<ShopContext> options) : DbContext(options)
{
    public DbSet<Product> Products => Set<Product>();
}

/// <summary>
/// Repository of products, mapped to product models.
/// </summary>
public class ProductRepository(ShopContext db, IMapper mapper)
    : RepositoryAsync<Product, ProductModel, ShopContext>(db, mapper);
