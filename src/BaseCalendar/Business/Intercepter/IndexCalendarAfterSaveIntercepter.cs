/*
 * Runs after a calendar event is saved and hands search indexing of the updated event to a
 * Hangfire background job, so the save does not wait for the search index.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using GALREVAN.BaseCalendar.Business.Intercepter;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.IndexedBaseCalendar.Business;

namespace GALREVAN.BaseCalendar.Business.Intercepter
{
    public class IndexCalendarAfterSaveIntercepter : ICalendarAfterSavedInterceptor
    {
        public int Order { get; set; } = 100;
        
        private readonly ICalendarEventMngIndexer _calendarEventMngIndexer;

        public IndexCalendarAfterSaveIntercepter(ICalendarEventMngIndexer calendarEventMngIndexer)
        {
            _calendarEventMngIndexer = calendarEventMngIndexer;
        }
        
        public async Task Intercept(Guid applicationId, CalendarEvent oldNodeEntity, CalendarEvent updatedNodeEntity, RequestUser actor)
        {
            // Hangfire stores this call with its argument values and runs it later on a worker, so
            // Intercept returns as soon as the job is queued.
            BackgroundJob.Enqueue(() => _calendarEventMngIndexer.IndexCalendarEvent(applicationId, updatedNodeEntity));
        }
    }
}
