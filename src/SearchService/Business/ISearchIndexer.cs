namespace GALREVAN.SearchService.Business;

/// <summary>
/// Indexes all of an application's objects of one kind.
/// </summary>
public interface ISearchIndexer
{
    Task Index(string applicationId);
}
