// Stand-in for Telerik's Appointment: a subject and body from Start to End.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Telerik.Windows.Controls.ScheduleView;

public class Appointment : IOccurrence, INotifyPropertyChanged
{
    private string? subject;
    private string? body;
    private DateTime start;
    private DateTime end;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string? Subject { get => subject; set => Set(ref subject, value); }

    public string? Body { get => body; set => Set(ref body, value); }

    public DateTime Start { get => start; set => Set(ref start, value); }

    public DateTime End { get => end; set => Set(ref end, value); }

    /// <summary>
    /// Unlike Telerik's Appointment, this property raises no PropertyChanged, so bindings to it
    /// miss changes.
    /// </summary>
    public bool IsAllDayEvent { get; set; }

    public override string ToString() => $"{Start:g} {Subject}";

    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
