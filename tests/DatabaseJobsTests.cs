using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.IndexedBaseCalendar.Business;
using GALREVAN.SearchService.Business;
using Hangfire;
using Hangfire.InMemory;
using static Backend.Tests.HostFixture;

namespace Backend.Tests;

[Collection(nameof(HostFixture))]
public class DatabaseJobsTests(HostFixture fixture)
{
    private static readonly DateTime Monday = new(2026, 3, 2, 9, 0, 0);

    [Fact]
    public async Task GetAllAsync_ReadsFilteredPagesFromTheDatabase()
    {
        var app = fixture.NewApplication(withSearch: false);
        var owner = Guid.NewGuid();
        var events = Enumerable.Range(0, 3).Select(i => Event(app, $"Owned {i}", Monday.AddDays(i))).ToList();
        events.ForEach(e => e.OwnerId = owner);
        var deleted = Event(app, "Deleted", Monday);
        deleted.OwnerId = owner;
        deleted.IsDeleted = true;
        await fixture.SaveAsync([.. events, deleted, Event(app, "Other owner", Monday), Event(Guid.NewGuid(), "Other app", Monday)]);

        using var scope = fixture.Scope();
        var repository = fixture.Get<ICalendarRepository>(scope);
        var page2 = await repository.GetAllAsync(app, new CalendarQueryModel { OwnerId = owner, CurrentPage = 2, PageSize = 2 });
        Assert.Equal(3, page2.TotalRecords);
        Assert.Equal(2, page2.TotalPages);
        Assert.Equal("Owned 2", Assert.Single(page2.Content).Title);

        // An application without a search setting is listed from the database even when the engine is asked for.
        var all = await repository.ListAllAsync(app, new CalendarQueryModel { UseSearchEngine = true, OwnerIds = [owner], PageSize = 2 });
        Assert.Equal(["Owned 0", "Owned 1", "Owned 2"], all.Select(e => e.Title));
    }

    [Fact]
    public async Task Converter_BuildsTheCalendarSearchDocument()
    {
        var app = fixture.NewApplication(withSearch: false);
        var calendarEvent = Event(app, " <b>Board</b> &amp; staff ", Monday);
        calendarEvent.Description = "<p>Yearly</p>";
        calendarEvent.IsActive = false;
        calendarEvent.Attendees = "[\"a1\",\"a2\"]";
        calendarEvent.EventDetail = "{\"room\":{\"floor\":3}}";

        using var scope = fixture.Scope();
        var document = await fixture.Get<ISearchDocumentConverter<CalendarEvent>>(scope).ConvertAsync(app, calendarEvent);

        Assert.Equal(calendarEvent.Id.ToString(), document.Id);
        Assert.Equal(app.ToString(), document.ApplicationId);
        Assert.Equal("<p>Yearly</p>", document.Description);
        var props = document.AdditionProperties;
        Assert.Equal("Board & staff", props["Title"]);
        Assert.Equal(false, props["IsSearchable"]);
        Assert.Equal(["a1", "a2"], (List<string>)props["AttendeesList"]);
        Assert.Equal(3L, ((Dictionary<string, object>)((Dictionary<string, object>)props["EventDetailObject"])["room"])["floor"]);
        Assert.False(props.ContainsKey("Location"));
    }

    [Fact]
    public async Task GetterService_FindsTheEventAndGivesNullForAMalformedId()
    {
        var app = fixture.NewApplication(withSearch: false);
        var calendarEvent = Event(app, "Found", Monday);
        await fixture.SaveAsync(calendarEvent);

        using var scope = fixture.Scope();
        var getter = fixture.Get<ISearchObjectGetterService<CalendarEvent>>(scope);
        Assert.Equal("Found", (await getter.FindSearchObjectAsync(app.ToString(), calendarEvent.Id.ToString())).Title);
        Assert.Null(await getter.FindSearchObjectAsync(app.ToString(), "not-a-guid"));
    }

    [Fact]
    public void Filter_CancelsARepeatOfAQueuedIndexJob()
    {
        var client = new BackgroundJobClient(new InMemoryStorage());
        var app = Guid.NewGuid();
        var calendarEvent = Event(app, "Queued", Monday);

        Assert.NotNull(client.Enqueue<CalendarMngIndexer>(x => x.IndexCalendarEvent(app, calendarEvent)));
        Assert.Null(client.Enqueue<CalendarMngIndexer>(x => x.IndexCalendarEvent(app, calendarEvent)));
        Assert.NotNull(client.Enqueue<CalendarMngIndexer>(x => x.IndexCalendarEvent(app, Event(app, "Other", Monday))));
    }
}
