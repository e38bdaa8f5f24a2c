namespace GALREVAN.Framework.ElasticSearch.Configs;

/// <summary>
/// Where an application's search documents live: the server's URL and the index's name.
/// </summary>
public class ElasticSearchSettings
{
    public string Url { get; set; }
    public string IndexName { get; set; }
}
