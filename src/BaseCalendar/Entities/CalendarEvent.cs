using GALREVAN.Framework.Extensions;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.BaseCalendar.Entities;

/// <summary>
/// A calendar event of one application, stored by EF Core. The *Object, *Obj and *List members
/// are no columns: they parse the raw JSON strings beside them, and are null when those are empty.
/// </summary>
public class CalendarEvent : ISearchObject
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public Guid? ObjectId { get; set; }
    public string ObjectName { get; set; }
    public string ObjectInfo { get; set; }
    public string Language { get; set; }
    public string LanguageName { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public bool IsPublish { get; set; }
    public string Location { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    /// <summary>Length of the event in minutes.</summary>
    public int Duration { get; set; }
    public string EventHistories { get; set; }
    public string RRULE { get; set; }
    public DateTime? StartRecurrence { get; set; }
    public DateTime? EndRecurrence { get; set; }
    public string ICalString { get; set; }
    public string EventDetail { get; set; }
    /// <summary>A JSON array of attendee ids.</summary>
    public string Attendees { get; set; }
    public string AttendeesInfo { get; set; }
    public string Guest { get; set; }
    public Guid? OwnerId { get; set; }
    public string DeletedReason { get; set; }
    public string ImageUrl { get; set; }
    public bool IsActive { get; set; }
    public bool IsDeleted { get; set; }

    public object EventHistoriesObject => EventHistories.ParseJson();
    public object EventDetailObject => EventDetail.ParseJson();
    public object AttendeesInfoObj => AttendeesInfo.ParseJson();
    public List<string> AttendeesList => (Attendees.ParseJson() as List<object>)?.Select(x => x?.ToString()).ToList();
}
