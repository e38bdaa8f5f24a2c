namespace GALREVAN.Framework.Common;

/// <summary>
/// One page of results, with the total count of all matches.
/// </summary>
public class Pagination<T>
{
    public Pagination(IEnumerable<T> content, long totalRecords, int currentPage, int pageSize)
    {
        Content = content.ToList();
        TotalRecords = totalRecords;
        CurrentPage = currentPage;
        PageSize = pageSize;
    }

    public IList<T> Content { get; }
    public long TotalRecords { get; }
    public int CurrentPage { get; }
    public int PageSize { get; }
    public int TotalPages => PageSize > 0 ? (int)((TotalRecords + PageSize - 1) / PageSize) : 0;
}
