/*
 * Wires up calendar search and indexing in dependency injection. It adds the shared search
 * components first, then the default generic search services for CalendarEvent, then the
 * calendar-specific converter, getter, indexer, repository and save/delete interceptors.
 */
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Intercepter;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.IndexedBaseCalendar.Business.Converter;
using GALREVAN.IndexedBaseCalendar.Business.GettersService;
using GALREVAN.IndexedBaseCalendar.Business.Intercepter;
using GALREVAN.SearchService.Business;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GALREVAN.IndexedBaseCalendar.Business;

public static class ServiceCollectionExtension
{
    public static IServiceCollection RegisterIndexedCalendarComponents(
        this IServiceCollection services, IConfiguration configuration)
    {
        services.RegisterSearchComponents(configuration);

        services.AddScoped<ISearchObjectService<CalendarEvent>,
            DefaultSearchObjectService<CalendarEvent>>();

        services.AddScoped<ISearchDocumentBuilder<CalendarEvent>,
            DefaultSearchDocumentBuilder<CalendarEvent>>();

        // This default converter is registered again below. With two registrations, a single
        // resolve returns the later one, while IEnumerable resolution returns both.
        services.AddScoped<ISearchDocumentConverter<CalendarEvent>,
            DefaultSearchDocumentConverter<CalendarEvent>>();

        services.AddScoped<ISearchObjectGetterService<CalendarEvent>,
            DefaultSearchObjectGetterService<CalendarEvent>>();

        services.AddScoped<IObjectIndexer<CalendarEvent>,
            DefaultObjectIndexer<CalendarEvent>>();

        // This registration comes after the default getter, so resolving a single
        // ISearchObjectGetterService<CalendarEvent> yields CalendarGetterService.
        services.AddScoped<ISearchObjectGetterService<CalendarEvent>,
            CalendarGetterService>();

        services.AddScoped<ISearchDocumentConverter<CalendarEvent>,
            CalendarSearchDocumentConverter>();

        // These are two separate registrations, so resolving each interface in the same scope
        // creates its own CalendarMngIndexer instance.
        services.AddScoped<ISearchIndexer, CalendarMngIndexer>();
        services.AddScoped<ICalendarEventMngIndexer, CalendarMngIndexer>();
        services.AddScoped<ICalendarRepository, EsCalendarRepository>();
        services.AddScoped<ICalendarAfterSavedInterceptor, IndexCalendarAfterSaveIntercepter>();
        // Hooks in the deletion interceptor that queues index removal.
        services.AddScoped<ICalendarAfterDeleteInterceptors, IndexCalendarAfterDeleteIntercepter>();

        return services;
    }
}
