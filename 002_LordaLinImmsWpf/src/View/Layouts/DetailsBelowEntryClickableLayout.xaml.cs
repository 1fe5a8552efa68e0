/*
 * A user control that exposes an entry name, an entry value and a click command as dependency
 * properties. Its markup binds to these properties, and the code behind does nothing but
 * initialize the component.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    /// <summary>
    /// Interaction logic for DetailsBelowEntryClickableLayout.xaml
    /// </summary>
    public partial class DetailsBelowEntryClickableLayout : UserControl
    {
        public string EntryName
        {
            get { return (string)GetValue(EntryNameProperty); }
            set { SetValue(EntryNameProperty, value); }
        }

        public string EntryValue
        {
            get { return (string)GetValue(EntryValueProperty); }
            set { SetValue(EntryValueProperty, value); }
        }

        /// <summary>
        /// With no default, this stays null until it is bound or set.
        /// </summary>
        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }


        /// <summary>
        /// The string literals passed to Register must match the CLR property names, or bindings
        /// through the wrapper and through the property name will disagree.
        /// </summary>
        public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register("EntryName", typeof(string), typeof(DetailsBelowEntryClickableLayout), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The value defaults to an empty string rather than null, so an unbound entry shows
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register("EntryValue", typeof(string), typeof(DetailsBelowEntryClickableLayout), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(DetailsBelowEntryClickableLayout));

        public DetailsBelowEntryClickableLayout()
        {
            InitializeComponent();
        }
    }
}
