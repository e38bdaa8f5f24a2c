/*
 * Contract for reading an application's calendar events: one event by id, one page of matches with
 * the total count, or every match of a query.
 */
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseCalendar.Business;

public interface ICalendarRepository
{
    Task<CalendarEvent> FindAsync(Guid applicationId, Guid id);
    Task<Pagination<CalendarEvent>> GetAllAsync(Guid applicationId, CalendarQueryModel queryModel);
    Task<IList<CalendarEvent>> ListAllAsync(Guid applicationId, CalendarQueryModel queryModel);
}
