using GALREVAN.BaseCalendar.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseService.DB;

/// <summary>
/// The calendar events' database; the host chooses the provider.
/// </summary>
public class CalendarDbContext : DbContext
{
    public CalendarDbContext(DbContextOptions<CalendarDbContext> options) : base(options)
    {
    }

    public DbSet<CalendarEvent> CalendarEvents { get; set; }
}
