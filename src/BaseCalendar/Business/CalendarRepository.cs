using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseCalendar.Business;

/// <summary>
/// Reads calendar events from the database. An application's events that are flagged as deleted
/// are left out of listings, which are ordered by start time.
/// </summary>
public class CalendarRepository : ICalendarRepository
{
    protected readonly CalendarDbContext DataContext;
    protected readonly ICacheService CacheService;

    public CalendarRepository(CalendarDbContext dataContext, ICacheService cacheService)
    {
        DataContext = dataContext;
        CacheService = cacheService;
    }

    public Task<CalendarEvent> FindAsync(Guid applicationId, Guid id)
    {
        return DataContext.CalendarEvents.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
    }

    public virtual async Task<Pagination<CalendarEvent>> GetAllAsync(Guid applicationId, CalendarQueryModel queryModel)
    {
        var query = Filter(applicationId, queryModel);
        var total = await query.LongCountAsync();
        var content = await query.Skip((queryModel.CurrentPage - 1) * queryModel.PageSize).Take(queryModel.PageSize).ToListAsync();
        return new Pagination<CalendarEvent>(content, total, queryModel.CurrentPage, queryModel.PageSize);
    }

    public virtual async Task<IList<CalendarEvent>> ListAllAsync(Guid applicationId, CalendarQueryModel queryModel)
    {
        return await Filter(applicationId, queryModel).ToListAsync();
    }

    /// <summary>
    /// The application's events with the given ids, in the order of the ids.
    /// </summary>
    public async Task<IEnumerable<CalendarEvent>> ListByIdsAsync(Guid applicationId, List<Guid> ids)
    {
        var events = await DataContext.CalendarEvents
            .Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id);
        return ids.Where(events.ContainsKey).Select(id => events[id]).ToList();
    }

    /// <summary>
    /// The structured filters, with the meaning the search engine's query gives them: a time
    /// bound holds when either the start or the end of an event is within it.
    /// </summary>
    private IQueryable<CalendarEvent> Filter(Guid applicationId, CalendarQueryModel m)
    {
        var query = DataContext.CalendarEvents.Where(x => x.ApplicationId == applicationId && !x.IsDeleted);
        if (m.Id != null) query = query.Where(x => x.Id == m.Id);
        if (m.ListId != null && m.ListId.Any()) query = query.Where(x => m.ListId.Contains(x.Id));
        if (m.AttendeeId != null)
        {
            var attendee = m.AttendeeId.Value.ToString();
            query = query.Where(x => x.Attendees.Contains(attendee));
        }
        if (m.OwnerId != null) query = query.Where(x => x.OwnerId == m.OwnerId);
        if (m.OwnerIds != null && m.OwnerIds.Any()) query = query.Where(x => x.OwnerId != null && m.OwnerIds.Contains(x.OwnerId.Value));
        if (m.StartTime != null) query = query.Where(x => x.StartTime >= m.StartTime || x.EndTime >= m.StartTime);
        if (m.EndTime != null) query = query.Where(x => x.StartTime <= m.EndTime || x.EndTime <= m.EndTime);
        if (!string.IsNullOrEmpty(m.Title)) query = query.Where(x => x.Title.Contains(m.Title));
        if (!string.IsNullOrEmpty(m.Location)) query = query.Where(x => x.Location.Contains(m.Location));
        if (!string.IsNullOrEmpty(m.Attendees)) query = query.Where(x => x.Attendees.Contains(m.Attendees));
        return query.OrderBy(x => x.StartTime).ThenBy(x => x.Id);
    }
}
