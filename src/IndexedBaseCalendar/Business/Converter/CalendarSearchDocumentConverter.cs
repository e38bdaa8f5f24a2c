/*
 * Turns a calendar event into a search document by extending the default converter. The base steps
 * always run first, and the calendar steps are layered on top of them. The event description is
 * copied into the document info. A fixed list of event fields is then written into the document's
 * addition properties, each under its field name. The title is cleaned with StripHtml before it is
 * stored, while the other values go in as they are.
 */
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;
using System.Net;

namespace GALREVAN.IndexedBaseCalendar.Business.Converter;

public class CalendarSearchDocumentConverter : DefaultSearchDocumentConverter<CalendarEvent>, 
    ISearchDocumentConverter<CalendarEvent>
{
    /// <summary>
    /// Holds no state of its own; the document builder and getter service are passed straight to
    /// the base converter.
    /// </summary>
    public CalendarSearchDocumentConverter(ISearchDocumentBuilder<CalendarEvent> searchDocumentBuilder, 
        ISearchObjectGetterService<CalendarEvent> searchObjectGetterService) : base(searchDocumentBuilder, searchObjectGetterService)
    {
    }

    protected override async Task AddDocumentInfo(SearchDocumentResponseModel document,
        CalendarEvent calendarEvent)
    {
        await base.AddDocumentInfo(document, calendarEvent);

        // This runs after the base call, so the event's raw description replaces any Description
        // value the base set.
        document.Description = calendarEvent.Description;
    }

    /// <summary>
    /// Only delegates to the base, so the original part of the document is built exactly as for any
    /// other type.
    /// </summary>
    protected override async Task BuildOriginal(SearchDocumentResponseModel document,
        CalendarEvent item)
    {
        await base.BuildOriginal(document, item);
    }

    protected override async Task BuildAdditionProperties(SearchDocumentResponseModel document,
        CalendarEvent entity)
    {
        await base.BuildAdditionProperties(document, entity);

        var props = document.AdditionProperties;

        // Every key is built as prefix plus field name, so changing this one value renames all the
        // keys below at once.
        var prefix = "";

        TryAddProps(props, prefix + "Id", entity.Id);
        TryAddProps(props, prefix + "ObjectId", entity.ObjectId);
        TryAddProps(props, prefix + "ObjectName", entity.ObjectName);
        TryAddProps(props, prefix + "ObjectInfo", entity.ObjectInfo);
        TryAddProps(props, prefix + "Language", entity.Language);
        TryAddProps(props, prefix + "LanguageName", entity.LanguageName);
        // Only the title is cleaned; Description and the other text fields keep any markup they
        // contain.
        TryAddProps(props, prefix + "Title", StripHtml(entity.Title));
        TryAddProps(props, prefix + "Description", entity.Description);
        TryAddProps(props, prefix + "IsPublish", entity.IsPublish);
        TryAddProps(props, prefix + "Location", entity.Location);
        TryAddProps(props, prefix + "StartTime", entity.StartTime);
        TryAddProps(props, prefix + "EndTime", entity.EndTime);
        TryAddProps(props, prefix + "Duration", entity.Duration);
        TryAddProps(props, prefix + "EventHistories", entity.EventHistories);
        TryAddProps(props, prefix + "RRULE", entity.RRULE);
        TryAddProps(props, prefix + "StartRecurrence", entity.StartRecurrence);
        TryAddProps(props, prefix + "EndRecurrence", entity.EndRecurrence);
        TryAddProps(props, prefix + "ICalString", entity.ICalString);
        TryAddProps(props, prefix + "EventDetail", entity.EventDetail);
        TryAddProps(props, prefix + "Attendees", entity.Attendees);
        TryAddProps(props, prefix + "AttendeesInfo", entity.AttendeesInfo);
        TryAddProps(props, prefix + "Guest", entity.Guest);
        TryAddProps(props, prefix + "OwnerId", entity.OwnerId);
        TryAddProps(props, prefix + "DeletedReason", entity.DeletedReason);
        TryAddProps(props, prefix + "ImageUrl", entity.ImageUrl);
        
        TryAddProps(props, prefix + "EventHistoriesObject", entity.EventHistoriesObject);
        TryAddProps(props, prefix + "EventDetailObject", entity.EventDetailObject);
        TryAddProps(props, prefix + "AttendeesList", entity.AttendeesList);
        TryAddProps(props, prefix + "AttendeesInfoObj", entity.AttendeesInfoObj);
        TryAddProps(props, prefix + "IsActive", entity.IsActive);
        TryAddProps(props, prefix + "IsSearchable", entity.IsActive);
        TryAddProps(props, prefix + "IsDeleted", entity.IsDeleted);
    }
    
    /// <summary>
    /// Null or empty input comes back unchanged. Any other input goes through RemoveHtmlTags, is
    /// trimmed, and then has its HTML entities decoded, for example "&amp;amp;" becomes "&amp;".
    /// Trimming happens before decoding, so whitespace produced by an entity such as "&amp;nbsp;"
    /// stays in the result.
    /// </summary>
    public string StripHtml(string html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return html;
        }

        return WebUtility.HtmlDecode(Framework.Common.StringUtils.RemoveHtmlTags(html).Trim());
    }
}
