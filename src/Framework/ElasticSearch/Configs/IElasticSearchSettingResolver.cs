using Microsoft.Extensions.Configuration;

namespace GALREVAN.Framework.ElasticSearch.Configs;

public interface IElasticSearchSettingResolver
{
    /// <summary>The application's search settings, or null when it has none.</summary>
    ElasticSearchSettings GetSetting(string applicationId);
}

/// <summary>
/// Reads the settings from configuration: the server's "ElasticSearch:Url", and the IndexName
/// under "ElasticSearch:Applications:{applicationId}".
/// </summary>
public class ElasticSearchSettingResolver : IElasticSearchSettingResolver
{
    private readonly IConfiguration _configuration;

    public ElasticSearchSettingResolver(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public ElasticSearchSettings GetSetting(string applicationId)
    {
        var section = _configuration.GetSection($"ElasticSearch:Applications:{applicationId}");
        if (string.IsNullOrEmpty(section["IndexName"]))
        {
            return null;
        }

        return new ElasticSearchSettings
        {
            Url = _configuration["ElasticSearch:Url"],
            IndexName = section["IndexName"]
        };
    }
}
