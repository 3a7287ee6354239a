namespace RalraTra.Primitives.Types.Interfaces;

/// <summary>
/// Entity identified by a primary key of type string.
/// </summary>
public interface IEntity : IEntity<string>
{
}
