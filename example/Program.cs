// The host's part: saves the events of a JSON file and lets the after-save jobs index them,
// searches, deletes one event, and reindexes. Usage: dotnet run --project example -- FILE TEXT
using System.Text.Json;
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Intercepter;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.IndexedBaseCalendar.Business;
using GALREVAN.SearchService.Business;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

// The content root is the build output folder, so the configuration, including the Calendar
// connection string and the ElasticSearch section, is read from files copied there rather than
// from the working directory.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
builder.Services.AddDbContext<CalendarDbContext>(o => o.UseSqlite(builder.Configuration.GetConnectionString("Calendar")));
builder.Services.AddSingleton<ICacheService, CacheService>();
builder.Services.AddHangfire(c => c.UseInMemoryStorage());
builder.Services.AddHangfireServer();
builder.Services.RegisterIndexedCalendarComponents(builder.Configuration);
using var host = builder.Build();
await host.StartAsync();

// The application is the first key under ElasticSearch:Applications, which must parse as a Guid;
// the setting resolver later looks up that same key to find the IndexName.
var app = Guid.Parse(builder.Configuration.GetSection("ElasticSearch:Applications").GetChildren().First().Key);
using var scope = host.Services.CreateScope();
var services = scope.ServiceProvider;
var db = services.GetRequiredService<CalendarDbContext>();
// Dropping and recreating the database makes every run start from no events.
await db.Database.EnsureDeletedAsync();
await db.Database.EnsureCreatedAsync();

var events = JsonSerializer.Deserialize<List<CalendarEvent>>(File.ReadAllText(args[0]), JsonSerializerOptions.Web);
// Each event is stamped with the configured application, since every repository query and every
// index write is keyed on ApplicationId.
events.ForEach(e => e.ApplicationId = app);
db.CalendarEvents.AddRange(events);
await db.SaveChangesAsync();
// Each event is new, so the after-save interceptors get null as the event before the save, and
// they run in ascending Order.
foreach (var e in events)
    foreach (var interceptor in services.GetServices<ICalendarAfterSavedInterceptor>().OrderBy(i => i.Order))
        await interceptor.Intercept(app, null, e, new RequestUser());
// Hangfire's succeeded count only grows during the host's life, so this step waits for one job per
// saved event and the delete step below waits for one more.
await JobsDone(events.Count);
await Search($"Saved {events.Count} events; search for \"{args[1]}\"", args[1]);

var deleted = events[0];
db.CalendarEvents.Remove(deleted);
await db.SaveChangesAsync();
foreach (var interceptor in services.GetServices<ICalendarAfterDeleteInterceptors>().OrderBy(i => i.Order))
    await interceptor.Intercept(app, deleted, new RequestUser());
await JobsDone(events.Count + 1);
await Search($"After deleting \"{deleted.Title}\", search for \"{args[1]}\"", args[1]);

// Reindexing takes the application id as a string and rebuilds the index from the events still in
// the database.
await services.GetRequiredService<ISearchIndexer>().Index(app.ToString());
// A null text sets no full-text criterion, so the search lists every event the index holds.
await Search("After reindexing, all events", null);
await host.StopAsync();

async Task Search(string step, string text)
{
    // Sort names a search-document field path in the form BuildSimpleBaseSorts reads, and the
    // model's paging defaults give page 1 of 20 results.
    var page = await services.GetRequiredService<ICalendarRepository>().GetAllAsync(app,
        new CalendarQueryModel { UseSearchEngine = true, FullTextSearch = text, Sort = "additionProperties.StartTime" });
    Console.WriteLine($"{step}: {page.TotalRecords} found, page {page.CurrentPage} of {page.TotalPages}");
    foreach (var e in page.Content)
        Console.WriteLine($"  {e.StartTime:yyyy-MM-dd HH:mm}  {e.Title} ({e.Location})");
}

// Waits until this many jobs have succeeded; the indexer's jobs log their failures and succeed.
static async Task JobsDone(long count)
{
    // Polls the in-memory job storage every 100 ms until the count is reached.
    while (JobStorage.Current.GetMonitoringApi().GetStatistics().Succeeded < count)
        await Task.Delay(100);
}
