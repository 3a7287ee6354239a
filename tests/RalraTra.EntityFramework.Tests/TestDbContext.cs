/*
 * Entity Framework Core context exposing Item and Category sets, with provider and options
 * supplied by whoever constructs it.
 */
using Microsoft.EntityFrameworkCore;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// Test database context.
/// </summary>
public class TestDbContext(DbContextOptions<TestDbContext> options) : DbContext(options)
{
    public DbSet<Item> Items => Set<Item>();
    public DbSet<Category> Categories => Set<Category>();
}
