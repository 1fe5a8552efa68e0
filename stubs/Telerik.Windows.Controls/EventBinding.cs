// Stand-in for Telerik's EventBinding: an event name and the command it runs.
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Controls;

public class EventBinding : Freezable
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(EventBinding));

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(EventBinding));

    public string? EventName { get; set; }

    public bool PassEventArgsToCommand { get; set; }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override Freezable CreateInstanceCore() => new EventBinding();
}
