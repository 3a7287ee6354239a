namespace RalraTra.Common.Paging;

/// <summary>
/// Paging options, by offset and limit or by page and page size.
/// </summary>
public class PagingOptions
{
    /// <summary>
    /// Number of items to skip.
    /// </summary>
    public int? Offset { get; set; }

    /// <summary>
    /// Number of items to take.
    /// </summary>
    public int? Limit { get; set; }

    /// <summary>
    /// Page number, from 1.
    /// </summary>
    public int? Page { get; set; }

    /// <summary>
    /// Number of items a page.
    /// </summary>
    public int? PageSize { get; set; }
}
