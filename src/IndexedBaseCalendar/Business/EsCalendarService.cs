/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using Nest;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Entities;

namespace GALREVAN.IndexedBaseCalendar.Business;

internal class EsCalendarService
{
    public EsCalendarService()
    {
    }
}
