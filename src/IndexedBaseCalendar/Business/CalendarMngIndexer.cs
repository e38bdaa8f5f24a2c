/*
 * Keeps the search index for calendar events in step with the repository. It can remove events by
 * Id, index one event (the method the after-save interceptor queues as a background job) or a
 * batch, and rebuild a whole application's index page by page from the repository. The string
 * entry point accepts an application id only if it parses to a non-empty Guid. Each operation
 * catches and logs its own exceptions, so search or repository errors never reach the caller or
 * fail a job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Hangfire;
using GALREVAN.BaseCalendar;
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Extensions;
using GALREVAN.SearchService.Business;

namespace GALREVAN.IndexedBaseCalendar.Business;

public class CalendarMngIndexer : ICalendarEventMngIndexer, ISearchIndexer
{
    private readonly ISearchObjectService<CalendarEvent> _searchService;
    private readonly IObjectIndexer<CalendarEvent> _objectIndexer;
    private readonly ICalendarRepository _calendarRepository;
    private readonly ILogger<CalendarEvent> _logger;

    public CalendarMngIndexer(ISearchObjectService<CalendarEvent> searchService,
        IObjectIndexer<CalendarEvent> objectIndexer, 
        ICalendarRepository calendarRepository,
        ILogger<CalendarEvent> logger)
    {
        _searchService = searchService;
        _objectIndexer = objectIndexer;
        _calendarRepository = calendarRepository;
        _logger = logger;
    }
    
    /// <summary>
    /// Removes the index entry keyed by the event's Id; a null response from the search service is
    /// turned into an exception so it is logged like any other failure.
    /// </summary>
    public async Task DeleteIndexedCalendarEvent(Guid applicationId, CalendarEvent calendar)
    {
        try
        {
            var result = await _searchService.DeleteAsync(applicationId, calendar.Id);
            if (result == null)
            {
                throw new Exception("Cannot delete index " + calendar.Title);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FailedToDeleteIndexCalendarEvent");
        }
    }

    /// <summary>
    /// Deletes one event at a time inside its own try block, so a failure on one is logged and the
    /// rest still get deleted; an empty sequence does nothing.
    /// </summary>
    public async Task DeleteIndexedCalendarEvent(Guid applicationId, IEnumerable<CalendarEvent> calendars)
    {
        foreach (var calendar in calendars)
        {
            try
            {
                var result = await _searchService.DeleteAsync(applicationId, calendar.Id);
                if (result == null)
                {
                    throw new Exception("Cannot delete index " + calendar.Title);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "FailedToDeleteIndexCalendarEvent");
            }
        }
    }
    
    /// <summary>
    /// Text that is not a Guid, or is the all-zero Guid, is ignored without logging; a valid id
    /// starts the full paged rebuild.
    /// </summary>
    public async Task Index(string applicationId)
    {
        if (Guid.TryParse(applicationId, out var appGuid) && appGuid != Guid.Empty)
        {
            await IndexCalendarEvents(appGuid);
        }
    }
    
    [DisableMultipleQueuedItemsFilter]
    public async Task IndexCalendarEvent(Guid applicationId, CalendarEvent calendarEvent)
    {
        try
        {
            var indexResponse = await _searchService.IndexAsync(applicationId, calendarEvent);
            if (indexResponse == null)
            {
                throw new Exception("Cannot index CalendarEvent " + calendarEvent.Title);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FailedToIndexCalendarEvent");
        }
    }

    /// <summary>
    /// Adds page-numbered log lines around the batch overload; errors from that overload are
    /// already logged and swallowed there.
    /// </summary>
    public async Task IndexCalendarEvents(Guid applicationId, List<CalendarEvent> calendarEvents, int currentPage)
    {
        _logger.LogInformation($"-- Indexing CalendarEvent page {currentPage}");

        await IndexCalendarEvents(applicationId, calendarEvents);

        _logger.LogInformation($"-- Finish indexing CalendarEvent page {currentPage}");
    }

    /// <summary>
    /// Sends the whole batch in one call; unlike the single-event overload, the response is
    /// discarded and only exceptions are logged.
    /// </summary>
    public async Task IndexCalendarEvents(Guid applicationId, IEnumerable<CalendarEvent> calendarEvents)
    {
        try
        {
            _ = await _searchService.IndexAsync(applicationId, calendarEvents);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FailedToIndexCalendarEvent");
        }
    }
    
    public async Task IndexCalendarEvents(Guid applicationId)
    {
        _logger.LogInformation("Indexing the calendarEvents...");
        
        try
        {
            var currentPage = 1;
            const int pageSize = 500;
            
            // One query model is reused for every page, and only CurrentPage changes between
            // fetches.
            var queryModel = new CalendarQueryModel();
            queryModel.PageSize = pageSize;
            queryModel.CurrentPage = currentPage;
            
            // Page 1 is fetched on its own so TotalPages is known before the loop.
            var calendarQueryResult = await _calendarRepository.GetAllAsync(applicationId, queryModel);

            var totalPages = calendarQueryResult.TotalPages;
            _logger.LogInformation($"-- Found {totalPages} pages.");
            
            await IndexCalendarEvents(applicationId, calendarQueryResult.Content.ToList(), currentPage);

            // If the repository reports 3 pages, page 1 has been indexed above and the loop
            // fetches pages 2 and 3; with 0 or 1 pages the loop does not run.
            currentPage = 2;
            while (currentPage <= totalPages)
            {
                queryModel.CurrentPage = currentPage;
                _logger.LogInformation($"-- Getting calendarEvent page {currentPage}");
                
                calendarQueryResult = await _calendarRepository.GetAllAsync(applicationId, queryModel);
                var calendarEvents = calendarQueryResult.Content.ToList();

                await IndexCalendarEvents(applicationId, calendarEvents, currentPage);
                
                currentPage++;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to index the calendarEvents.");
        }
        
        // Logged even after a failure, so this line alone does not show that every page was
        // indexed.
        _logger.LogInformation("Finish indexing calendarEvents.");
    }
}
