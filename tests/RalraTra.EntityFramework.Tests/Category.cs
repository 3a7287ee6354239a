namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// Test entity that items refer to.
/// </summary>
public class Category
{
    /// <summary>
    /// Seeded as "tools", which only item a refers to.
    /// </summary>
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}
