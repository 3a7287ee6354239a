using RalraTra.Primitives.Types.Interfaces;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// Test entity: keyed, soft deletable and audited, with a navigation to include.
/// </summary>
public class Item : IEntity, ISoftDeletable, IAuditable
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int Age { get; set; }
    /// <summary>
    /// Soft deleted items stay stored but the repositories leave them out of lists.
    /// </summary>
    public bool IsDeleted { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? UpdatedDate { get; set; }
    /// <summary>
    /// Null for b and c; only a has a category.
    /// </summary>
    public string? CategoryId { get; set; }
    public Category? Category { get; set; }
}
