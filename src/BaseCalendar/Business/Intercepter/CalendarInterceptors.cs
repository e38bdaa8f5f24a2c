using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Business.Interceptors;

namespace GALREVAN.BaseCalendar.Business.Intercepter;

/// <summary>
/// Called, in Order, after a calendar event was saved, with the event before and after the save.
/// </summary>
public interface ICalendarAfterSavedInterceptor
{
    int Order { get; }
    Task Intercept(Guid applicationId, CalendarEvent oldNodeEntity, CalendarEvent updatedNodeEntity, RequestUser actor);
}

/// <summary>
/// Called, in Order, after a calendar event was deleted.
/// </summary>
public interface ICalendarAfterDeleteInterceptors : IAfterDeletedInterceptor<CalendarEvent>
{
}
