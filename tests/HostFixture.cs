/*
 * Builds and starts one generic host for the test collection, with SQLite in a temporary file,
 * Hangfire with in-memory storage and a processing server, the indexed calendar registrations, and
 * a StandIn listening at the ElasticSearch:Url address. InitializeAsync picks a free loopback
 * port, starts the StandIn there, builds and starts the host and creates the schema; DisposeAsync
 * stops the host and deletes the file. Tests resolve services through Scope and Get, write rows
 * with SaveAsync, and wait on background jobs with Eventually.
 */
using System.Net;
using System.Net.Sockets;
using ElasticsearchStandIn;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Cache;
using GALREVAN.IndexedBaseCalendar.Business;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Backend.Tests;

/// <summary>
/// The host's part: configuration, logging, SQLite, Hangfire with in-memory storage and a server,
/// the module's registrations, and the Elasticsearch stand-in on a free loopback port.
/// </summary>
public sealed class HostFixture : IAsyncLifetime
{
    /// <summary>
    /// Fixed base time for test events, which tests offset by days, hours or minutes.
    /// </summary>
    public static readonly DateTime Monday = new(2026, 3, 2, 9, 0, 0);
    /// <summary>
    /// A unique file name keeps each fixture's database apart.
    /// </summary>
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"calendar-{Guid.NewGuid()}.db");
    private IHost _host;
    private StandIn _standIn;

    public IConfiguration Configuration { get; private set; }

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system choose a free port, and the listener is stopped at once
        // so the StandIn can bind it.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}";
        port.Stop();
        _standIn = new StandIn(url);
        var builder = Host.CreateApplicationBuilder();
        // Set before the configuration is handed to RegisterIndexedCalendarComponents.
        builder.Configuration["ElasticSearch:Url"] = url;
        builder.Services.AddDbContext<CalendarDbContext>(o => o.UseSqlite($"Data Source={_database}"));
        builder.Services.AddSingleton<ICacheService, CacheService>();
        builder.Services.AddHangfire(c => c.UseInMemoryStorage());
        builder.Services.AddHangfireServer();
        builder.Services.RegisterIndexedCalendarComponents(builder.Configuration);
        // Kept so NewApplication can add per-application index settings after the host has
        // started.
        Configuration = builder.Configuration;
        _host = builder.Build();
        await _host.StartAsync();
        using var scope = Scope();
        // The schema is created once, and every test in the collection shares this database.
        await Get<CalendarDbContext>(scope).Database.EnsureCreatedAsync();
    }

    public async Task DisposeAsync()
    {
        await _host.StopAsync();
        _host.Dispose();
        _standIn.Dispose();
        File.Delete(_database);
    }

    public IServiceScope Scope() => _host.Services.CreateScope();

    public static T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>A new application; with search, it gets an index of its own.</summary>
    public Guid NewApplication(bool withSearch)
    {
        var applicationId = Guid.NewGuid();
        if (withSearch)
        {
            // Only applications with an IndexName entry here are expected to use the search
            // engine; without one, queries fall back to the database.
            Configuration[$"ElasticSearch:Applications:{applicationId}:IndexName"] = $"Calendar-{applicationId}";
        }
        return applicationId;
    }

    public async Task SaveAsync(params CalendarEvent[] events)
    {
        using var scope = Scope();
        var db = Get<CalendarDbContext>(scope);
        db.CalendarEvents.AddRange(events);
        await db.SaveChangesAsync();
    }

    public static async Task Eventually(Func<Task<bool>> condition)
    {
        // Until the first job has run, the application's index may not exist, and a search fails.
        for (var i = 0; i < 100; i++)
        {
            // Tries up to 100 times at 100 ms intervals, about ten seconds, treating
            // InvalidOperationException as not ready yet; the final call outside the try lets a
            // failure or exception surface.
            try { if (await condition()) return; }
            catch (InvalidOperationException) { }
            await Task.Delay(100);
        }
        Assert.True(await condition());
    }

    /// <summary>
    /// An active event with a fresh id, ending the given number of hours after start, one by
    /// default.
    /// </summary>
    public static CalendarEvent Event(Guid applicationId, string title, DateTime start, int hours = 1) => new()
    {
        Id = Guid.NewGuid(), ApplicationId = applicationId, Title = title, StartTime = start,
        EndTime = start.AddHours(hours), IsActive = true
    };
}

[CollectionDefinition(nameof(HostFixture))]
public class HostCollection : ICollectionFixture<HostFixture>;
