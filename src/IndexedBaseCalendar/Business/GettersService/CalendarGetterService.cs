/*
 * Loads a calendar event for the search service from string ids: both ids must parse as Guids
 * before the repository is queried, and if either fails, null is returned without any lookup.
 */
using System;
using System.Threading.Tasks;
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.SearchService.Business;

namespace GALREVAN.IndexedBaseCalendar.Business.GettersService;

public class CalendarGetterService: ISearchObjectGetterService<CalendarEvent>
{
    private readonly ICalendarRepository _calendarRepository;

    public CalendarGetterService(ICalendarRepository calendarRepository)
    {
        _calendarRepository = calendarRepository;
    }

    public async Task<CalendarEvent> FindSearchObjectAsync(string applicationId, string id)
    {
        if (Guid.TryParse(applicationId, out var appId) && Guid.TryParse(id, out var calendarId))
            return await _calendarRepository.FindAsync(appId, calendarId);
        return null;
    }
}
