/*
 * Exercises the calendar module's database-backed paths through the shared host: paging and
 * filtering in the repository, conversion of an event into a search document, lookup of one event
 * by string ids, and Hangfire's handling of a repeated indexing job. Each test creates its own
 * application id, so rows that other tests save into the shared SQLite file fall outside its
 * filters.
 */
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.IndexedBaseCalendar.Business;
using GALREVAN.SearchService.Business;
using Hangfire;
using Hangfire.InMemory;
using static Backend.Tests.HostFixture;

namespace Backend.Tests;

/// <summary>
/// Shares one HostFixture, and so one host and database file, with SearchEngineJobsTests.
/// </summary>
[Collection(nameof(HostFixture))]
public class DatabaseJobsTests(HostFixture fixture)
{
    [Fact]
    public async Task GetAllAsync_ReadsFilteredPagesFromTheDatabase()
    {
        var app = fixture.NewApplication(withSearch: false);
        var owner = Guid.NewGuid();
        var events = Enumerable.Range(0, 4).Select(i => Event(app, $"Owned {i}", Monday.AddDays(i))).ToList();
        events.ForEach(e => e.OwnerId = owner);
        events[3].IsDeleted = true;
        // Five rows belong to the queried application: four owned ones, one of them deleted, and
        // one with another owner; the last row belongs to a different application.
        await fixture.SaveAsync([.. events, Event(app, "Other owner", Monday), Event(Guid.NewGuid(), "Other app", Monday)]);

        using var scope = fixture.Scope();
        var repository = Get<ICalendarRepository>(scope);
        var page2 = await repository.GetAllAsync(app, new CalendarQueryModel { OwnerId = owner, CurrentPage = 2, PageSize = 2 });
        // Three live owned events at page size 2 give two pages, and page 2 holds only the third,
        // since Owned 3 is deleted.
        Assert.Equal((3, 2), (page2.TotalRecords, page2.TotalPages));
        Assert.Equal("Owned 2", Assert.Single(page2.Content).Title);

        // Without a search setting, the database answers even when the engine is asked for.
        var all = await repository.ListAllAsync(app, new CalendarQueryModel { UseSearchEngine = true, OwnerIds = [owner], PageSize = 2 });
        // All three titles come back although PageSize is 2, so ListAllAsync reads past a single
        // page.
        Assert.Equal(["Owned 0", "Owned 1", "Owned 2"], all.Select(e => e.Title));
    }

    [Fact]
    public async Task Converter_BuildsTheCalendarSearchDocument()
    {
        var app = fixture.NewApplication(withSearch: false);
        // The title carries surrounding spaces, tags and an entity, and the assertions expect it
        // stripped and decoded to Board & staff, while Description keeps its tags.
        var calendarEvent = Event(app, " <b>Board</b> &amp; staff ", Monday);
        (calendarEvent.Description, calendarEvent.IsActive) = ("<p>Yearly</p>", false);
        (calendarEvent.Attendees, calendarEvent.EventDetail) = ("[\"a1\",\"a2\"]", "{\"floor\":3}");

        using var scope = fixture.Scope();
        var document = await Get<ISearchDocumentConverter<CalendarEvent>>(scope).ConvertAsync(app, calendarEvent);

        Assert.Equal((calendarEvent.Id.ToString(), app.ToString(), "<p>Yearly</p>"), (document.Id, document.ApplicationId, document.Description));
        var props = document.AdditionProperties;
        Assert.Equal("Board & staff", props["Title"]);
        // An inactive event maps to IsSearchable false.
        Assert.Equal(false, props["IsSearchable"]);
        // Attendees and EventDetail are parsed from their JSON strings, and the number in
        // EventDetail arrives as a long.
        Assert.Equal(["a1", "a2"], (List<string>)props["AttendeesList"]);
        Assert.Equal(3L, ((Dictionary<string, object>)props["EventDetailObject"])["floor"]);
    }

    [Fact]
    public async Task GetterService_FindsTheEventAndGivesNullForAMalformedId()
    {
        var app = fixture.NewApplication(withSearch: false);
        var calendarEvent = Event(app, "Found", Monday);
        await fixture.SaveAsync(calendarEvent);

        using var scope = fixture.Scope();
        var getter = Get<ISearchObjectGetterService<CalendarEvent>>(scope);
        Assert.Equal("Found", (await getter.FindSearchObjectAsync(app.ToString(), calendarEvent.Id.ToString())).Title);
        // A malformed id gives null rather than an exception.
        Assert.Null(await getter.FindSearchObjectAsync(app.ToString(), "not-a-guid"));
    }

    [Fact]
    public void Filter_CancelsARepeatOfAQueuedIndexJob()
    {
        // A client over fresh in-memory storage that no server processes, so jobs are only queued
        // and never run.
        var client = new BackgroundJobClient(new InMemoryStorage());
        var app = Guid.NewGuid();
        var calendarEvent = Event(app, "Queued", Monday);

        Assert.NotNull(client.Enqueue<CalendarMngIndexer>(x => x.IndexCalendarEvent(app, calendarEvent)));
        // An identical second enqueue returns null because its creation is cancelled, while a job
        // for a different event is still queued.
        Assert.Null(client.Enqueue<CalendarMngIndexer>(x => x.IndexCalendarEvent(app, calendarEvent)));
        Assert.NotNull(client.Enqueue<CalendarMngIndexer>(x => x.IndexCalendarEvent(app, Event(app, "Other", Monday))));
    }
}
