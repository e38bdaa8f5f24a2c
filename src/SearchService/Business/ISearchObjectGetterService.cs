using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business;

/// <summary>
/// Finds an indexed object of an application by its id.
/// </summary>
public interface ISearchObjectGetterService<T>
{
    Task<T> FindSearchObjectAsync(string applicationId, string id);
}

/// <summary>
/// Finds the object as it was kept in the application's search document; null when there is none.
/// </summary>
public class DefaultSearchObjectGetterService<T> : ISearchObjectGetterService<T> where T : class
{
    private readonly IElasticSearchSettingResolver _settingResolver;

    public DefaultSearchObjectGetterService(IElasticSearchSettingResolver settingResolver)
    {
        _settingResolver = settingResolver;
    }

    public async Task<T> FindSearchObjectAsync(string applicationId, string id)
    {
        var settings = _settingResolver.GetSetting(applicationId);
        if (settings == null)
        {
            return null;
        }

        var response = await ElasticUtils.BuildClient(settings)
            .GetAsync<KeptDocument>(id, g => g.Index(ElasticUtils.BuildIndexName(settings)));
        return response.Found ? response.Source.Original : null;
    }

    /// <summary>The part of a SearchDocumentResponseModel that holds the object.</summary>
    private class KeptDocument
    {
        public T Original { get; set; }
    }
}
