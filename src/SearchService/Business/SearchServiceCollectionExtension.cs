using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.SearchService.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.SearchService.Business;

public static class SearchServiceCollectionExtension
{
    /// <summary>
    /// Registers what every kind of indexed object shares: the search settings from the
    /// configuration, and the query helper.
    /// </summary>
    public static IServiceCollection RegisterSearchComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IElasticSearchSettingResolver>(new ElasticSearchSettingResolver(configuration));
        services.AddSingleton<IEsQueryHelper, EsQueryHelper>();
        return services;
    }
}
