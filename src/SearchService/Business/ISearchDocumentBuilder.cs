/*
 * Starts an object's search document with its id and its application, both as strings; any
 * ISearchObject can use the default, and the converter fills in the rest.
 */
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business;

/// <summary>Starts an object's search document with what identifies it.</summary>
public interface ISearchDocumentBuilder<T>
{
    SearchDocumentResponseModel Build(Guid applicationId, T item);
}

public class DefaultSearchDocumentBuilder<T> : ISearchDocumentBuilder<T> where T : ISearchObject
{
    public SearchDocumentResponseModel Build(Guid applicationId, T item)
    {
        return new SearchDocumentResponseModel
        {
            Id = item.Id.ToString(),
            ApplicationId = applicationId.ToString()
        };
    }
}
