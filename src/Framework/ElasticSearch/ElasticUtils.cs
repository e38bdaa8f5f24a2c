using GALREVAN.Framework.ElasticSearch.Configs;
using Nest;

namespace GALREVAN.Framework.ElasticSearch;

public static class ElasticUtils
{
    public static ElasticClient BuildClient(ElasticSearchSettings settings)
    {
        return new ElasticClient(new ConnectionSettings(new Uri(settings.Url)));
    }

    public static string BuildIndexName(ElasticSearchSettings settings)
    {
        return settings.IndexName.ToLowerInvariant();
    }

    /// <summary>
    /// Marks a field path in expressions given to NEST's field inference, which reads the method by
    /// its name and appends the suffix: x => x.Id.Suffix("keyword") is the field "id.keyword".
    /// </summary>
    public static object Suffix(this object @object, string suffix) => @object;
}
