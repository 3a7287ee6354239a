namespace RalraTra.Primitives.Types.Interfaces;

/// <summary>
/// Entity that keeps the dates of its creation and last update.
/// </summary>
public interface IAuditable
{
    /// <summary>
    /// Date the entity was created, in UTC.
    /// </summary>
    DateTime CreatedDate { get; set; }

    /// <summary>
    /// Date the entity was last updated, in UTC; null until its first update.
    /// </summary>
    DateTime? UpdatedDate { get; set; }
}
