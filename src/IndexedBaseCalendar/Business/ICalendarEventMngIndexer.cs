/*
 * Declares the search-index operations for calendar events, each scoped to an application id. It
 * can index a single event, a given collection, a paged list, or by application id alone. It can
 * also remove one or several events from the index.
 */
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.SearchService.Business;

namespace GALREVAN.IndexedBaseCalendar.Business;

public interface ICalendarEventMngIndexer: ISearchIndexer
{
    public Task IndexCalendarEvent(Guid applicationId, CalendarEvent calendarEvent);
    public Task IndexCalendarEvents(Guid applicationId);
    public Task IndexCalendarEvents(Guid applicationId, List<CalendarEvent> calendarEvents, int currentPage);
    public Task IndexCalendarEvents(Guid applicationId, IEnumerable<CalendarEvent> calendarEvents);
    public Task DeleteIndexedCalendarEvent(Guid applicationId, CalendarEvent calendarEvent);
    public Task DeleteIndexedCalendarEvent(Guid applicationId, IEnumerable<CalendarEvent> calendarEvents);
}
