namespace RalraTra.Primitives.Types.Interfaces;

/// <summary>
/// Entity that is marked as deleted instead of being removed.
/// </summary>
public interface ISoftDeletable
{
    /// <summary>
    /// Whether the entity is marked as deleted.
    /// </summary>
    bool IsDeleted { get; set; }
}
