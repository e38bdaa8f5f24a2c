/*
 * Runs after a calendar event is deleted and queues a Hangfire background job that removes the
 * event from the search index. The deletion call does not wait for the index work.
 */
using Hangfire;
using GALREVAN.BaseCalendar.Business.Intercepter;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Business.Interceptors;

namespace GALREVAN.IndexedBaseCalendar.Business.Intercepter;

public class IndexCalendarAfterDeleteIntercepter : ICalendarAfterDeleteInterceptors, IAfterDeletedInterceptor<CalendarEvent>
{
    private readonly ICalendarEventMngIndexer _calendarEventMngIndexer;

    public IndexCalendarAfterDeleteIntercepter(ICalendarEventMngIndexer calendarEventMngIndexer)
    {
        _calendarEventMngIndexer = calendarEventMngIndexer;
    }

    public int Order => 100;

    /// <summary>
    ///     The Intercept after the node deleting operation
    /// </summary>
    public async Task Intercept(Guid applicationId, CalendarEvent deletedNode,
        RequestUser actor)
    {
        // Hangfire stores the call and its arguments, then runs it later in a worker that resolves
        // its own ICalendarEventMngIndexer. The deleted event is therefore serialized, and the
        // actor is not passed on.
        BackgroundJob.Enqueue(() => _calendarEventMngIndexer.DeleteIndexedCalendarEvent(applicationId,
            deletedNode));
    }
}
