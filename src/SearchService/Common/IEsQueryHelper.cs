using System.Linq.Expressions;
using GALREVAN.SearchService.Entities;
using Nest;

namespace GALREVAN.SearchService.Common;

/// <summary>
/// Builds the queries and sorts that searches over search documents share.
/// </summary>
public interface IEsQueryHelper
{
    Fields GetTextSearchFields();
    QueryContainer BuildListTextSearchQuery(IEnumerable<string> texts, Fields fields, double minimumShouldMatchPercentage);
    QueryContainer BuildFullTextSearchQuery(string text, Fields fields, double minimumShouldMatchPercentage);
    QueryContainer BuildListSearchQuery<TValue>(IEnumerable<TValue> values, Expression<Func<SearchDocumentResponseModel, object>> field);
    IList<ISort> BuildSimpleBaseSorts(string sort);
}

public class EsQueryHelper : IEsQueryHelper
{
    /// <summary>The document's title and description.</summary>
    public Fields GetTextSearchFields()
    {
        return Infer.Fields<SearchDocumentResponseModel>(x => x.Title, x => x.Description);
    }

    /// <summary>Matches a document that matches any one of the texts.</summary>
    public QueryContainer BuildListTextSearchQuery(IEnumerable<string> texts, Fields fields, double minimumShouldMatchPercentage)
    {
        return new BoolQuery
        {
            Should = texts.Select(text => BuildFullTextSearchQuery(text, fields, minimumShouldMatchPercentage)).ToList()
        };
    }

    /// <summary>Matches a document that has at least the given percentage of the text's words in one of the fields.</summary>
    public QueryContainer BuildFullTextSearchQuery(string text, Fields fields, double minimumShouldMatchPercentage)
    {
        return new MultiMatchQuery
        {
            Query = text,
            Fields = fields,
            MinimumShouldMatch = MinimumShouldMatch.Percentage(minimumShouldMatchPercentage)
        };
    }

    /// <summary>Matches a document whose field holds any one of the values.</summary>
    public QueryContainer BuildListSearchQuery<TValue>(IEnumerable<TValue> values, Expression<Func<SearchDocumentResponseModel, object>> field)
    {
        return new TermsQuery { Field = Infer.Field(field), Terms = values.Cast<object>() };
    }

    /// <summary>
    /// Sorts on document fields, given as comma-separated "field" or "field desc" parts, e.g.
    /// "additionProperties.StartTime desc"; null when no sort is given.
    /// </summary>
    public IList<ISort> BuildSimpleBaseSorts(string sort)
    {
        if (string.IsNullOrWhiteSpace(sort))
        {
            return null;
        }

        return sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(part => part.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Select(words => (ISort)new FieldSort
            {
                Field = words[0],
                Order = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                    ? SortOrder.Descending
                    : SortOrder.Ascending
            })
            .ToList();
    }
}
