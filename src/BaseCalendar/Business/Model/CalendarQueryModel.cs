using GALREVAN.Framework.Common;

namespace GALREVAN.BaseCalendar.Business.Model;

/// <summary>
/// Criteria for listing calendar events. Unset criteria filter nothing; ListTextSearch and
/// FullTextSearch are served by the search engine only.
/// </summary>
public class CalendarQueryModel : PagingQueryModel
{
    public bool? UseSearchEngine { get; set; }
    public Guid? Id { get; set; }
    public List<Guid> ListId { get; set; }
    public Guid? AttendeeId { get; set; }
    public Guid? OwnerId { get; set; }
    public List<Guid> OwnerIds { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string Title { get; set; }
    public string Location { get; set; }
    public string Attendees { get; set; }
    public List<string> ListTextSearch { get; set; }
    public string FullTextSearch { get; set; }
}
