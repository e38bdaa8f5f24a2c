/*
 * Drives the search-engine side of the module through the shared host and the StandIn: save and
 * delete interceptors that queue Hangfire jobs, direct indexing and deletion of events, reindexing
 * of a whole application, and the query filters as the engine applies them. Each test registers an
 * application with its own index, writes rows to SQLite, indexes them and reads back through the
 * repository. Search forces UseSearchEngine and a start-time sort so results compare in a fixed
 * order, and tests whose work runs in a background job wait with Eventually.
 */
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Intercepter;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.IndexedBaseCalendar.Business;
using GALREVAN.SearchService.Business;
using static Backend.Tests.HostFixture;

namespace Backend.Tests;

[Collection(nameof(HostFixture))]
public class SearchEngineJobsTests(HostFixture fixture)
{
    /// <summary>
    /// Sort path into the search document's additional properties.
    /// </summary>
    private const string ByStart = "additionProperties.StartTime";

    private async Task<List<string>> Search(Guid app, CalendarQueryModel query)
    {
        using var scope = fixture.Scope();
        (query.UseSearchEngine, query.Sort) = (true, query.Sort ?? ByStart);
        return (await Get<ICalendarRepository>(scope).ListAllAsync(app, query)).Select(e => e.Title).ToList();
    }

    [Fact]
    public async Task AfterSave_QueuesAJobThatIndexesTheEvent()
    {
        var app = fixture.NewApplication(withSearch: true);
        var calendarEvent = Event(app, "Saved", Monday);
        await fixture.SaveAsync(calendarEvent);

        using var scope = fixture.Scope();
        // The interceptor only queues a job, so the result is polled rather than asserted at once.
        await Get<ICalendarAfterSavedInterceptor>(scope).Intercept(app, null, calendarEvent, new RequestUser());

        await Eventually(async () => (await Search(app, new CalendarQueryModel())).SequenceEqual(["Saved"]));
    }

    [Fact]
    public async Task AfterDelete_QueuesAJobThatRemovesTheEventFromTheIndex()
    {
        var app = fixture.NewApplication(withSearch: true);
        var calendarEvent = Event(app, "Deleted", Monday);
        await fixture.SaveAsync(calendarEvent);
        using var scope = fixture.Scope();
        // Indexed directly and awaited so the event is searchable before the delete job is queued.
        await Get<ICalendarEventMngIndexer>(scope).IndexCalendarEvent(app, calendarEvent);
        Assert.Equal(["Deleted"], await Search(app, new CalendarQueryModel()));

        await Get<ICalendarAfterDeleteInterceptors>(scope).Intercept(app, calendarEvent, new RequestUser());

        // The event stays in the database, so only the index can leave it out.
        await Eventually(async () => (await Search(app, new CalendarQueryModel())).Count == 0);
    }

    [Fact]
    public async Task Reindex_IndexesEveryPageOfTheApplicationsEvents()
    {
        var app = fixture.NewApplication(withSearch: true);
        // With 501 rows, the count below checks that reindexing covered every page it read rather
        // than only the first.
        await fixture.SaveAsync(Enumerable.Range(0, 501).Select(i => Event(app, $"Event {i}", Monday.AddMinutes(i))).ToArray());
        // Guid.Empty gets an index name and a row, yet its index is expected not to exist below,
        // so Index leaves the empty id out.
        fixture.Configuration[$"ElasticSearch:Applications:{Guid.Empty}:IndexName"] = "calendar-empty";
        await fixture.SaveAsync(Event(Guid.Empty, "Empty application", Monday));

        using var scope = fixture.Scope();
        var indexer = Get<ISearchIndexer>(scope);
        await indexer.Index(app.ToString());
        await indexer.Index(Guid.Empty.ToString());
        // A malformed id is accepted without throwing.
        await indexer.Index("not-a-guid");

        var repository = Get<ICalendarRepository>(scope);
        // PageSize 1 keeps the content small while TotalRecords still reports every indexed event.
        var page = await repository.GetAllAsync(app, new CalendarQueryModel { UseSearchEngine = true, PageSize = 1 });
        Assert.Equal(501, page.TotalRecords);
        // Nothing was indexed for the empty id, so its index does not exist.
        await Assert.ThrowsAnyAsync<Exception>(() => Search(Guid.Empty, new CalendarQueryModel()));
    }

    [Fact]
    public async Task Lists_AreIndexedAndDeleted()
    {
        var app = fixture.NewApplication(withSearch: true);
        var events = new[] { Event(app, "One", Monday), Event(app, "Two", Monday.AddDays(1)), Event(app, "Three", Monday.AddDays(2)) };
        await fixture.SaveAsync(events);

        using var scope = fixture.Scope();
        var indexer = Get<ICalendarEventMngIndexer>(scope);
        await indexer.IndexCalendarEvents(app, events.AsEnumerable());
        // One and Two are removed, leaving Three.
        await indexer.DeleteIndexedCalendarEvent(app, events.Take(2));

        Assert.Equal(["Three"], await Search(app, new CalendarQueryModel()));
    }

    [Fact]
    public async Task Search_AppliesEveryFilterTextSearchSortAndPaging()
    {
        var app = fixture.NewApplication(withSearch: true);
        Guid ownerA = Guid.NewGuid(), ownerB = Guid.NewGuid(), attendee1 = Guid.NewGuid(), attendee2 = Guid.NewGuid();
        var board = Event(app, "Board meeting", Monday);
        (board.OwnerId, board.Location, board.Attendees, board.Description) = (ownerA, "Room 1", $"[\"{attendee1}\"]", "quarterly budget review");
        var lunch = Event(app, "Team lunch", Monday.AddDays(1).AddHours(3));
        (lunch.OwnerId, lunch.Location, lunch.Attendees) = (ownerB, "Cafe", $"[\"{attendee2}\"]");
        var dinner = Event(app, "Board dinner", Monday.AddDays(2).AddHours(10), hours: 2);
        (dinner.OwnerId, dinner.Location) = (ownerA, "Room 2");
        // The deleted event is indexed too, yet every query below leaves it out, even when it is
        // asked for by id.
        var deleted = Event(app, "Board deleted", Monday);
        deleted.IsDeleted = true;
        var events = new[] { board, lunch, dinner, deleted };
        await fixture.SaveAsync(events);
        using (var scope = fixture.Scope())
        {
            await Get<ICalendarEventMngIndexer>(scope).IndexCalendarEvents(app, events.AsEnumerable());
        }

        Assert.Equal(["Team lunch"], await Search(app, new() { Id = lunch.Id }));
        Assert.Equal(["Board meeting", "Board dinner"], await Search(app, new() { ListId = [board.Id, dinner.Id, deleted.Id] }));
        Assert.Equal(["Board meeting", "Board dinner"], await Search(app, new() { OwnerId = ownerA }));
        Assert.Equal(["Team lunch"], await Search(app, new() { OwnerIds = [ownerB] }));
        Assert.Equal(["Board meeting"], await Search(app, new() { AttendeeId = attendee1 }));
        Assert.Equal(["Team lunch"], await Search(app, new() { Attendees = attendee2.ToString() }));
        // A bound holds when either the start or the end of the event is within it.
        Assert.Equal(["Team lunch", "Board dinner"], await Search(app, new() { StartTime = lunch.StartTime.AddMinutes(30) }));
        // Only Board meeting starts before this upper bound; the others start a day or more later.
        Assert.Equal(["Board meeting"], await Search(app, new() { EndTime = board.StartTime.AddMinutes(30) }));
        // Title and Location match regardless of case.
        Assert.Equal(["Board meeting", "Board dinner"], await Search(app, new() { Title = "board" }));
        Assert.Equal(["Team lunch"], await Search(app, new() { Location = "cafe" }));
        // The words are found in Description.
        Assert.Equal(["Board meeting"], await Search(app, new() { FullTextSearch = "budget review" }));
        // Matching any one of the terms is enough.
        Assert.Equal(["Team lunch", "Board dinner"], await Search(app, new() { ListTextSearch = ["lunch", "dinner"] }));

        using var pageScope = fixture.Scope();
        var page = await Get<ICalendarRepository>(pageScope).GetAllAsync(app,
            new CalendarQueryModel { UseSearchEngine = true, Sort = ByStart + " desc", CurrentPage = 1, PageSize = 2 });
        Assert.Equal(["Board dinner", "Team lunch"], page.Content.Select(e => e.Title));
        Assert.Equal((3, 2), (page.TotalRecords, page.TotalPages));
    }
}
