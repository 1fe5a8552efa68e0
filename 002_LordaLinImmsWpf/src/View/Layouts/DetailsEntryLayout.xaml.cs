/*
 * A details row that exposes an entry name, an entry value, a value brush, a background brush and
 * a copy flag as dependency properties for its markup. The value brush follows the LabelPrimary
 * resource from construction. The background brush has no default and is not set here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    /// <summary>
    /// Interaction logic for DetailsEntryLayout.xaml
    /// </summary>
    public sealed partial class DetailsEntryLayout : UserControl
    {
        /// <summary>
        /// nameof keeps each registered name in step with its property, so renaming the property
        /// cannot break bindings by name.
        /// </summary>
        public static readonly DependencyProperty EntryNameProperty =
            DependencyProperty.Register(
                nameof(EntryName),
                typeof(string),
                typeof(DetailsEntryLayout), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty EntryValueProperty =
            DependencyProperty.Register(
                nameof(EntryValue),
                typeof(string),
                typeof(DetailsEntryLayout), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Registered without metadata, so the default is null. The constructor gives it a resource
        /// reference instead.
        /// </summary>
        public static readonly DependencyProperty EntryValueColorProperty =
            DependencyProperty.Register(
                nameof(EntryValueColor),
                typeof(SolidColorBrush),
                typeof(DetailsEntryLayout), null);

        /// <summary>
        /// Nothing in this class assigns a background, so it stays null until it is bound or set.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(
                nameof(BackgroundColor),
                typeof(SolidColorBrush),
                typeof(DetailsEntryLayout), null);

        /// <summary>
        /// Copying is allowed by default.
        /// </summary>
        public static readonly DependencyProperty CanCopyValueProperty =
            DependencyProperty.Register(
                nameof(CanCopyValue),
                typeof(bool),
                typeof(DetailsEntryLayout), new UIPropertyMetadata(true));

        public string EntryName
        {
            get => (string)GetValue(EntryNameProperty);
            set => SetValue(EntryNameProperty, value);
        }

        public string EntryValue
        {
            get => (string)GetValue(EntryValueProperty);
            set => SetValue(EntryValueProperty, value);
        }

        public SolidColorBrush EntryValueColor
        {
            get => (SolidColorBrush)GetValue(EntryValueColorProperty);
            set => SetValue(EntryValueColorProperty, value);
        }

        public SolidColorBrush BackgroundColor
        {
            get => (SolidColorBrush)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public bool CanCopyValue
        {
            get => (bool)GetValue(CanCopyValueProperty);
            set => SetValue(CanCopyValueProperty, value);
        }

        public DetailsEntryLayout()
        {
            InitializeComponent();

            // The brush tracks the LabelPrimary resource. A later local value replaces this link.
            SetResourceReference(EntryValueColorProperty, "LabelPrimary");
        }
    }
}
