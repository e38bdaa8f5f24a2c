/*
 * Writes search documents to an application's Elasticsearch index through NEST. Each call builds a
 * new client from the settings' URL and targets the index name that ElasticUtils lowercases, so
 * callers pass only the resolved settings. The type parameter names the kind of object, but the
 * default writer does not use it. NEST takes each document's id from its Id property, so a second
 * write of the same object replaces the first.
 */
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.SearchService.Entities;
using Nest;

namespace GALREVAN.SearchService.Business;

/// <summary>
/// Writes the search documents of one kind of object to an application's index.
/// </summary>
public interface IObjectIndexer<T>
{
    Task<IndexResponse> IndexAsync(ElasticSearchSettings settings, SearchDocumentResponseModel document);
    Task<BulkResponse> IndexAsync(ElasticSearchSettings settings, IEnumerable<SearchDocumentResponseModel> documents);
    Task<DeleteResponse> DeleteAsync(ElasticSearchSettings settings, string id);
}

public class DefaultObjectIndexer<T> : IObjectIndexer<T>
{
    public Task<IndexResponse> IndexAsync(ElasticSearchSettings settings, SearchDocumentResponseModel document)
    {
        return ElasticUtils.BuildClient(settings).IndexAsync(document, i => i.Index(ElasticUtils.BuildIndexName(settings)));
    }

    public Task<BulkResponse> IndexAsync(ElasticSearchSettings settings, IEnumerable<SearchDocumentResponseModel> documents)
    {
        return ElasticUtils.BuildClient(settings).IndexManyAsync(documents, ElasticUtils.BuildIndexName(settings));
    }

    public Task<DeleteResponse> DeleteAsync(ElasticSearchSettings settings, string id)
    {
        // The id is the Guid's string form, the same form the document builder writes into Id.
        return ElasticUtils.BuildClient(settings).DeleteAsync<SearchDocumentResponseModel>(id, d => d.Index(ElasticUtils.BuildIndexName(settings)));
    }
}
