namespace RalraTra.Primitives.Types.Models;

/// <summary>
/// Direction of ordering.
/// </summary>
public enum OrderDirection
{
    /// <summary>
    /// Smallest first.
    /// </summary>
    Ascending,

    /// <summary>
    /// Largest first.
    /// </summary>
    Descending
}
