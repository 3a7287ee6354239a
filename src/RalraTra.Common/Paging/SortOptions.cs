namespace RalraTra.Common.Paging;

/// <summary>
/// Sorting of [EntityType] by the name of a [ModelType] property, as a JSON client sends it.
/// </summary>
/// <typeparam name="EntityType">Entity type to sort.</typeparam>
/// <typeparam name="ModelType">Model type whose property names the client knows.</typeparam>
public class SortOptions<EntityType, ModelType>
{
    /// <summary>
    /// Name of the ModelType property to order by.
    /// </summary>
    public string? OrderBy { get; set; }

    /// <summary>
    /// Whether to order ascending.
    /// </summary>
    public bool Ascending { get; set; } = true;
}
