/*
 * A row that shows an entry name with an expand or collapse toggle. It exposes the name, a
 * collapsed flag and a command for the toggle as dependency properties for its markup. The code
 * behind only initializes the component.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    /// <summary>
    /// Interaction logic for DetailsExpandCollapseEntryLayout.xaml
    /// </summary>
    public sealed partial class DetailsExpandCollapseEntryLayout : UserControl
    {
        public string EntryName
        {
            get { return (string)GetValue(EntryNameProperty); }
            set { SetValue(EntryNameProperty, value); }
        }

        /// <summary>
        /// Nothing in this class flips this flag; whoever sets it or runs the command must change
        /// it.
        /// </summary>
        public bool IsEntryCollapsed
        {
            get { return (bool)GetValue(IsEntryCollapsedProperty); }
            set { SetValue(IsEntryCollapsedProperty, value); }
        }

        public ICommand ExpandCollapseClickCommand
        {
            get { return (ICommand)GetValue(ExpandCollapseClickCommandProperty); }
            set { SetValue(ExpandCollapseClickCommandProperty, value); }
        }

        /// <summary>
        /// The registered names are literals and must match the wrapper property names.
        /// </summary>
        public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register("EntryName", typeof(string), typeof(DetailsExpandCollapseEntryLayout), new PropertyMetadata(string.Empty));
        /// <summary>
        /// False by default, so the entry starts expanded.
        /// </summary>
        public static readonly DependencyProperty IsEntryCollapsedProperty = DependencyProperty.Register("IsEntryCollapsed", typeof(bool), typeof(DetailsExpandCollapseEntryLayout), new UIPropertyMetadata(false));
        /// <summary>
        /// Without metadata, the command is null until it is bound.
        /// </summary>
        public static readonly DependencyProperty ExpandCollapseClickCommandProperty = DependencyProperty.Register("ExpandCollapseClickCommand", typeof(ICommand), typeof(DetailsExpandCollapseEntryLayout));

        public DetailsExpandCollapseEntryLayout()
        {
            InitializeComponent();
        }
    }
}
