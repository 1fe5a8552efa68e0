/*
 * Extends a Telerik ScheduleView appointment with an event type, an integer colour and the id of
 * the entity it represents, all set once in the constructor. DisplayEntity passes the type and id
 * to the callback given there, so how an entity is shown is left to whoever builds the
 * appointment.
 */
using LordaLin.Imms.Models;
using Telerik.Windows.Controls.ScheduleView;

namespace LordaLin.Imms.Wpf.View;

public sealed class CalendarAppointment : Appointment
{
    public EventType Type { get; }
    public int EventColor { get; }
    readonly long entityId;
    readonly Action<EventType, long> displayAction;

    public CalendarAppointment(string name, DateTime startDate, DateTime endDate, string description, int color, EventType type, long entityId, Action<EventType, long> displayAction)
    {
        Subject = name;
        Body = description;
        Start = startDate;
        End = endDate;
        EventColor = color;
        Type = type;
        this.entityId = entityId;
        this.displayAction = displayAction;
    }

    public void DisplayEntity()
    {
        displayAction.Invoke(Type, entityId);
    }
}
