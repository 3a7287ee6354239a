namespace RalraTra.Common.Paging;

/// <summary>
/// One page of items with its paging figures.
/// </summary>
/// <typeparam name="T">Item type.</typeparam>
public class PagedResult<T>
{
    /// <summary>
    /// Items of the page.
    /// </summary>
    public IEnumerable<T>? Items { get; set; }

    /// <summary>
    /// Number of items asked for.
    /// </summary>
    public int? Limit { get; set; }

    /// <summary>
    /// Number of items skipped.
    /// </summary>
    public int? Offset { get; set; }

    /// <summary>
    /// Number of items in the page.
    /// </summary>
    public int? ItemsCount { get; set; }

    /// <summary>
    /// Number of items in all pages.
    /// </summary>
    public int TotalItemsCount { get; set; }
}
