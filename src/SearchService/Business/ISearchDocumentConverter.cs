using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business;

/// <summary>
/// Turns an object into its search document.
/// </summary>
public interface ISearchDocumentConverter<T>
{
    Task<SearchDocumentResponseModel> ConvertAsync(Guid applicationId, T item);
}

/// <summary>
/// Builds the document, then fills its information, the original object and the property
/// dictionary, each in a step that a converter for one kind of object extends.
/// </summary>
public class DefaultSearchDocumentConverter<T> : ISearchDocumentConverter<T> where T : ISearchObject
{
    private readonly ISearchDocumentBuilder<T> _searchDocumentBuilder;

    public DefaultSearchDocumentConverter(ISearchDocumentBuilder<T> searchDocumentBuilder,
        ISearchObjectGetterService<T> searchObjectGetterService)
    {
        _searchDocumentBuilder = searchDocumentBuilder;
        SearchObjectGetterService = searchObjectGetterService;
    }

    /// <summary>Finds indexed objects, for converters that need more than the object given.</summary>
    protected ISearchObjectGetterService<T> SearchObjectGetterService { get; }

    public async Task<SearchDocumentResponseModel> ConvertAsync(Guid applicationId, T item)
    {
        var document = _searchDocumentBuilder.Build(applicationId, item);
        await AddDocumentInfo(document, item);
        await BuildOriginal(document, item);
        await BuildAdditionProperties(document, item);
        return document;
    }

    protected virtual Task AddDocumentInfo(SearchDocumentResponseModel document, T item)
    {
        document.Title = item.Title;
        return Task.CompletedTask;
    }

    protected virtual Task BuildOriginal(SearchDocumentResponseModel document, T item)
    {
        document.Original = item;
        return Task.CompletedTask;
    }

    protected virtual Task BuildAdditionProperties(SearchDocumentResponseModel document, T item)
    {
        document.AdditionProperties ??= new Dictionary<string, object>();
        return Task.CompletedTask;
    }

    /// <summary>Adds a property that has a value and is not there yet.</summary>
    protected static void TryAddProps(IDictionary<string, object> props, string key, object value)
    {
        if (value != null)
        {
            props.TryAdd(key, value);
        }
    }
}
