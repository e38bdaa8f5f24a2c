namespace GALREVAN.SearchService.Entities;

/// <summary>
/// An object that can be indexed: what every search document takes from it.
/// </summary>
public interface ISearchObject
{
    Guid Id { get; }
    string Title { get; }
}
