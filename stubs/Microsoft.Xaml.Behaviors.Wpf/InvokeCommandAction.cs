// Stand-in for Microsoft.Xaml.Behaviors' InvokeCommandAction: executes a bound command when its trigger fires.
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors;

public class InvokeCommandAction : FrameworkElement
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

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

    internal void Invoke(DependencyObject? element, EventArgs args)
    {
        // The action is not in the element tree, so a FindAncestor binding is resolved from the trigger's element.
        if (BindingOperations.GetBinding(this, CommandProperty) is { RelativeSource.Mode: RelativeSourceMode.FindAncestor } binding)
        {
            var source = FindAncestor(element, binding.RelativeSource.AncestorType, binding.RelativeSource.AncestorLevel);
            if (source != null)
                SetBinding(CommandProperty, new Binding { Path = binding.Path, Source = source });
        }
        // The event arguments never reach the command here, unlike the library, whose
        // PassEventArgsToCommand and EventArgsConverter can hand them over when CommandParameter
        // is unset.
        var parameter = CommandParameter;
        if (Command?.CanExecute(parameter) == true)
            Command.Execute(parameter);
    }

    private static DependencyObject? FindAncestor(DependencyObject? element, Type type, int level)
    {
        for (var node = element == null ? null : System.Windows.Media.VisualTreeHelper.GetParent(element); node != null; node = System.Windows.Media.VisualTreeHelper.GetParent(node))
        {
            if (type.IsInstanceOfType(node) && --level <= 0)
                return node;
        }
        return null;
    }
}
