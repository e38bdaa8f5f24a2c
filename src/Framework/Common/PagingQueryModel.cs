namespace GALREVAN.Framework.Common;

/// <summary>Paging and sorting: the 1-based page, the page size, and the sort.</summary>
public class PagingQueryModel
{
    public int CurrentPage { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public string Sort { get; set; }
}
