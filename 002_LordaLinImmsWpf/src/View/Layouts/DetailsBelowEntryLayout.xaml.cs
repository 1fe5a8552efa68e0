/*
 * A user control that exposes an entry name, an entry value and a flag for whether the value can
 * be copied. All three are dependency properties for its markup, and there is no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    /// <summary>
    /// Interaction logic for DetailsBelowEntryLayout.xaml
    /// </summary>
    public partial class DetailsBelowEntryLayout : UserControl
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
        /// True by default, so copying is allowed unless a binding or setter turns it off.
        /// </summary>
        public bool CanCopyValue
        {
            get { return (bool)GetValue(CanCopyValueProperty); }
            set { SetValue(CanCopyValueProperty, value); }
        }

        /// <summary>
        /// The registered names are literals and must stay in step with the wrapper property names.
        /// </summary>
        public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register("EntryName", typeof(string), typeof(DetailsBelowEntryLayout), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register("EntryValue", typeof(string), typeof(DetailsBelowEntryLayout), new PropertyMetadata(string.Empty));
        /// <summary>
        /// UIPropertyMetadata with true sets the default used when nothing is bound.
        /// </summary>
        public static readonly DependencyProperty CanCopyValueProperty = DependencyProperty.Register("CanCopyValue", typeof(bool), typeof(DetailsBelowEntryLayout), new UIPropertyMetadata(true));

        public DetailsBelowEntryLayout()
        {
            InitializeComponent();
        }
    }
}
