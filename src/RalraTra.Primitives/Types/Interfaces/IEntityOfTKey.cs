namespace RalraTra.Primitives.Types.Interfaces;

/// <summary>
/// Entity identified by a primary key of type [TKey].
/// </summary>
/// <typeparam name="TKey">Primary key type.</typeparam>
public interface IEntity<TKey>
{
    /// <summary>
    /// Primary key value.
    /// </summary>
    TKey Id { get; set; }
}
