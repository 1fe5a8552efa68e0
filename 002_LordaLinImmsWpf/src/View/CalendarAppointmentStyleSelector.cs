/*
 * Picks an appointment's style from its event type and the active view's orientation, with one
 * horizontal and one vertical style per type. Items that aren't CalendarAppointments, or that
 * carry an unmatched type, go to the Telerik base selector. The eight style properties are
 * assigned from outside, and RefreshStyles swaps each one for whatever a supplied function
 * returns, so styles can be replaced without building a new selector. The static colours are
 * shared values built from fixed integers through the same brush converter the appointments use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public sealed class CalendarAppointmentStyleSelector : OrientedAppointmentItemStyleSelector
{
    /// <summary>
    /// Computed once during type initialisation; only the resulting brush's Color is kept, and the
    /// field is public and writable.
    /// </summary>
    public static Color ActivityColor = ArgbToSolidColorBrushConverter.Convert(ArgbExtensions.ToArgbColor(65535)).Color;

    public static Color CaseColor = ArgbToSolidColorBrushConverter.Convert(ArgbExtensions.ToArgbColor(858993663)).Color;

    public static Color WorkTicketColor = ArgbToSolidColorBrushConverter.Convert(ArgbExtensions.ToArgbColor(1717987071)).Color;

    public static Color UnavailableBlockColor = ArgbToSolidColorBrushConverter.Convert(ArgbExtensions.ToArgbColor(-741092353)).Color;

    /// <summary>
    /// null! only silences nullable warnings: a style that is never assigned stays null, and
    /// SelectStyle then returns null for that type and orientation.
    /// </summary>
    public Style ActivityHorizontalStyle { get; set; } = null!;

    public Style CaseHorizontalStyle { get; set; } = null!;

    public Style WorkTicketHorizontalStyle { get; set; } = null!;

    public Style UnavailableBlockHorizontalStyle { get; set; } = null!;

    public Style ActivityVerticalStyle { get; set; } = null!;

    public Style CaseVerticalStyle { get; set; } = null!;

    public Style WorkTicketVerticalStyle { get; set; } = null!;

    public Style UnavailableBlockVerticalStyle { get; set; } = null!;

    /// <summary>
    /// Each style is replaced by the function's result, and the function is handed null for any
    /// style that was never assigned.
    /// </summary>
    internal void RefreshStyles(Func<Style, Style> getRefreshedStyle)
    {
        ActivityHorizontalStyle = getRefreshedStyle(ActivityHorizontalStyle);
        CaseHorizontalStyle = getRefreshedStyle(CaseHorizontalStyle);
        WorkTicketHorizontalStyle = getRefreshedStyle(WorkTicketHorizontalStyle);
        UnavailableBlockHorizontalStyle = getRefreshedStyle(UnavailableBlockHorizontalStyle);

        ActivityVerticalStyle = getRefreshedStyle(ActivityVerticalStyle);
        CaseVerticalStyle = getRefreshedStyle(CaseVerticalStyle);
        WorkTicketVerticalStyle = getRefreshedStyle(WorkTicketVerticalStyle);
        UnavailableBlockVerticalStyle = getRefreshedStyle(UnavailableBlockVerticalStyle);
    }

    public override Style SelectStyle(object item, System.Windows.DependencyObject container, ViewDefinitionBase activeViewDefinition)
    {
        // Null items and items that aren't CalendarAppointments go straight to the base selector.
        if (item as CalendarAppointment is not CalendarAppointment appointment)
        {
            return base.SelectStyle(item, container, activeViewDefinition);
        }

        // For example, a Case item in a horizontal view gets CaseHorizontalStyle, and any other
        // orientation gets CaseVerticalStyle.
        return appointment.Type switch
        {
            EventType.Activity => activeViewDefinition.GetOrientation() == Orientation.Horizontal ? ActivityHorizontalStyle : ActivityVerticalStyle,
            EventType.Case => activeViewDefinition.GetOrientation() == Orientation.Horizontal ? CaseHorizontalStyle : CaseVerticalStyle,
            EventType.WorkTicket => activeViewDefinition.GetOrientation() == Orientation.Horizontal ? WorkTicketHorizontalStyle : WorkTicketVerticalStyle,
            EventType.UnavailableBlock => activeViewDefinition.GetOrientation() == Orientation.Horizontal ? UnavailableBlockHorizontalStyle : UnavailableBlockVerticalStyle,
            _ => base.SelectStyle(item, container, activeViewDefinition),
        };
    }
}
