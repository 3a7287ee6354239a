namespace RalraTra.Common.Paging;

/// <summary>
/// Text search on [EntityType] by the names of [ModelType] properties, as a JSON client sends them.
/// </summary>
/// <typeparam name="EntityType">Entity type to search.</typeparam>
/// <typeparam name="ModelType">Model type whose property names the client knows.</typeparam>
public class SearchOptions<EntityType, ModelType>
{
    /// <summary>
    /// Text to look for.
    /// </summary>
    public string? SearchQuery { get; set; }

    /// <summary>
    /// Names of the ModelType properties to search in.
    /// </summary>
    public IEnumerable<string>? Searchable { get; set; }
}
