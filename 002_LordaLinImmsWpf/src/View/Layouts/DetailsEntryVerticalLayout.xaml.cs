/*
 * A details row that exposes a name, a value, a value brush and a copy flag as dependency
 * properties for its markup. The value brush is linked to the LabelPrimary resource in the
 * constructor, so it follows that resource until it is set directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    /// <summary>
    /// Interaction logic for DetailsEntryVerticalLayout.xaml
    /// </summary>
    public partial class DetailsEntryVerticalLayout : UserControl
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
        /// This starts as a resource reference rather than a default value, because its
        /// registration has no metadata.
        /// </summary>
        public SolidColorBrush EntryValueColor
        {
            get { return (SolidColorBrush)GetValue(EntryValueColorProperty); }
            set { SetValue(EntryValueColorProperty, value); }
        }

        public bool CanCopyValue
        {
            get { return (bool)GetValue(CanCopyValueProperty); }
            set { SetValue(CanCopyValueProperty, value); }
        }

        /// <summary>
        /// The string literals must match the wrapper property names for bindings to line up.
        /// </summary>
        public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register("EntryName", typeof(string), typeof(DetailsEntryVerticalLayout), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register("EntryValue", typeof(string), typeof(DetailsEntryVerticalLayout), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty EntryValueColorProperty = DependencyProperty.Register("EntryValueColor", typeof(SolidColorBrush), typeof(DetailsEntryVerticalLayout), null);
        /// <summary>
        /// Copying defaults to allowed through UIPropertyMetadata(true).
        /// </summary>
        public static readonly DependencyProperty CanCopyValueProperty = DependencyProperty.Register("CanCopyValue", typeof(bool), typeof(DetailsEntryVerticalLayout), new UIPropertyMetadata(true));

        public DetailsEntryVerticalLayout()
        {
            InitializeComponent();

            // The resource reference is applied after InitializeComponent, so it is in place
            // before the control is shown.
            SetResourceReference(EntryValueColorProperty, "LabelPrimary");
        }
    }
}
