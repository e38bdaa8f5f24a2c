/*
 * Ties an application's objects to its index: each call resolves the application's search
 * settings, converts the objects to documents, and hands them to the object indexer. WriteAsync is
 * the shared gate for all three operations. Without settings, nothing is converted or sent and
 * null is returned. An answer the engine marks as not valid also becomes null, so a caller cannot
 * tell the two cases apart and gets no error detail.
 */
using GALREVAN.Framework.ElasticSearch.Configs;
using Nest;

namespace GALREVAN.SearchService.Business;

/// <summary>
/// Keeps an application's index of one kind of object. Each call returns the engine's answer, or
/// null when the application has no search setting or the engine refused.
/// </summary>
public interface ISearchObjectService<T>
{
    Task<IndexResponse> IndexAsync(Guid applicationId, T item);
    Task<BulkResponse> IndexAsync(Guid applicationId, IEnumerable<T> items);
    Task<DeleteResponse> DeleteAsync(Guid applicationId, Guid id);
}

public class DefaultSearchObjectService<T> : ISearchObjectService<T>
{
    private readonly IElasticSearchSettingResolver _settingResolver;
    private readonly ISearchDocumentConverter<T> _converter;
    private readonly IObjectIndexer<T> _objectIndexer;

    public DefaultSearchObjectService(IElasticSearchSettingResolver settingResolver,
        ISearchDocumentConverter<T> converter, IObjectIndexer<T> objectIndexer)
    {
        _settingResolver = settingResolver;
        _converter = converter;
        _objectIndexer = objectIndexer;
    }

    public Task<IndexResponse> IndexAsync(Guid applicationId, T item)
    {
        return WriteAsync(applicationId, async settings =>
            await _objectIndexer.IndexAsync(settings, await _converter.ConvertAsync(applicationId, item)));
    }

    public Task<BulkResponse> IndexAsync(Guid applicationId, IEnumerable<T> items)
    {
        return WriteAsync(applicationId, async settings =>
        {
            var documents = new List<Entities.SearchDocumentResponseModel>();
            // Items are converted one at a time, in their order, and all are sent afterwards in a
            // single bulk write.
            foreach (var item in items)
            {
                documents.Add(await _converter.ConvertAsync(applicationId, item));
            }
            return await _objectIndexer.IndexAsync(settings, documents);
        });
    }

    public Task<DeleteResponse> DeleteAsync(Guid applicationId, Guid id)
    {
        return WriteAsync(applicationId, settings => _objectIndexer.DeleteAsync(settings, id.ToString()));
    }

    private async Task<TResponse> WriteAsync<TResponse>(Guid applicationId,
        Func<ElasticSearchSettings, Task<TResponse>> write) where TResponse : class, IResponse
    {
        var settings = _settingResolver.GetSetting(applicationId.ToString());
        if (settings == null)
        {
            return null;
        }

        // Exceptions thrown while converting or writing are not caught here and reach the caller.
        var response = await write(settings);
        return response.IsValid ? response : null;
    }
}
