using GALREVAN.Framework.Common;
using Nest;

namespace GALREVAN.SearchService.Business.Core;

public static class ElasticClientExtensions
{
    /// <summary>
    /// Runs the search for the page that the paging model asks for; throws when the engine fails.
    /// </summary>
    public static async Task<Pagination<T>> GetPagedAsync<T>(this IElasticClient client, SearchRequest<T> request,
        PagingQueryModel paging) where T : class
    {
        request.From = (paging.CurrentPage - 1) * paging.PageSize;
        request.Size = paging.PageSize;
        var response = await client.SearchAsync<T>(request);
        if (!response.IsValid)
        {
            throw response.OriginalException ?? new InvalidOperationException(response.DebugInformation);
        }

        return new Pagination<T>(response.Documents, response.Total, paging.CurrentPage, paging.PageSize);
    }
}
