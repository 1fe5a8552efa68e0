/*
 * A user control around a delete button. It lets callers attach click handlers straight to the
 * inner button and bind a command through DeleteCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    /// <summary>
    /// Interaction logic for DeleteButtonLayout.xaml
    /// </summary>
    public sealed partial class DeleteButtonLayout : UserControl
    {
        /// <summary>
        /// Handlers are added to and removed from the inner button. DeleteButton comes from
        /// InitializeComponent, so subscribing works only on a constructed control.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add => DeleteButton.Click += value;
            remove => DeleteButton.Click -= value;
        }

        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// The property is registered under the name DeleteCommand, so bindings must use that name.
        /// Without metadata, its default is null.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(DeleteButtonLayout));

        public DeleteButtonLayout()
        {
            InitializeComponent();
        }
    }
}
