namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// Model that items map to.
/// </summary>
public class ItemModel
{
    /// <summary>
    /// Has no IsDeleted or CategoryId, so those names are unknown as model properties.
    /// </summary>
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int Age { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? UpdatedDate { get; set; }
}
