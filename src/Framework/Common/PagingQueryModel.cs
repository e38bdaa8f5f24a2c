namespace GALREVAN.Framework.Common;

/// <summary>
/// Paging and sorting of a query: the 1-based page, the page size, and the sort, given as
/// comma-separated "field" or "field desc" parts.
/// </summary>
public class PagingQueryModel
{
    public int CurrentPage { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public string Sort { get; set; }
}
