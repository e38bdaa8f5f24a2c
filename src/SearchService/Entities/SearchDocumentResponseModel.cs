namespace GALREVAN.SearchService.Entities;

/// <summary>
/// The document that an object is indexed as, and that searches return.
/// </summary>
public class SearchDocumentResponseModel
{
    public string Id { get; set; }
    public string ApplicationId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    /// <summary>The indexed object itself.</summary>
    public object Original { get; set; }
    public Dictionary<string, object> AdditionProperties { get; set; }
}
