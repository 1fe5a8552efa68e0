/*
 * A details row that exposes a name, a value, a value brush, an ARGB integer, a copy flag, an icon
 * and a flag for a "more" icon as dependency properties for its markup. The value brush is tied to
 * the LabelPrimary resource when the control is built, so it follows that resource until a local
 * value replaces it. The icon has a default glyph image, and the "more" icon is hidden by default.
 * The code behind has no further logic.
 */
using LordaLin.Imms.Wpf.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    /// <summary>
    /// Interaction logic for DetailsEntryColorLayout.xaml
    /// </summary>
    public partial class DetailsEntryColorLayout : UserControl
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
        /// Stored as a packed int. Because the metadata gives no default value, the value is 0
        /// until set.
        /// </summary>
        public int ArgbColor
        {
            get { return (int)GetValue(ArgbColorProperty); }
            set { SetValue(ArgbColorProperty, value); }
        }

        /// <summary>
        /// The constructor fills this from a resource reference, so it is not null once the
        /// resource resolves.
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

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public bool ShowMoreIcon
        {
            get { return (bool)GetValue(ShowMoreIconProperty); }
            set { SetValue(ShowMoreIconProperty, value); }
        }

        /// <summary>
        /// The name and value default to empty strings so that unbound text shows nothing.
        /// </summary>
        public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register("EntryName", typeof(string), typeof(DetailsEntryColorLayout), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register("EntryValue", typeof(string), typeof(DetailsEntryColorLayout), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ArgbColorProperty = DependencyProperty.Register("ArgbColor", typeof(int), typeof(DetailsEntryColorLayout), new PropertyMetadata(propertyChangedCallback: null));
        /// <summary>
        /// Registered without metadata. The constructor, not a default value, gives this property
        /// its starting brush.
        /// </summary>
        public static readonly DependencyProperty EntryValueColorProperty = DependencyProperty.Register("EntryValueColor", typeof(SolidColorBrush), typeof(DetailsEntryColorLayout), null);
        public static readonly DependencyProperty CanCopyValueProperty = DependencyProperty.Register("CanCopyValue", typeof(bool), typeof(DetailsEntryColorLayout), new UIPropertyMetadata(true));
        /// <summary>
        /// The default image is built once when the class loads and is shared as the default by
        /// every instance. It is a 14-unit gray glyph from the TelerikWebUI font.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(DetailsEntryColorLayout),
            new PropertyMetadata(RadGlyph.GetImageSource(RadGlyphHelper.GetGlyph("&#xe032;"), 14, Brushes.Gray, "TelerikWebUI")));
        /// <summary>
        /// False by default, so the "more" icon is off unless requested.
        /// </summary>
        public static readonly DependencyProperty ShowMoreIconProperty = DependencyProperty.Register(
            nameof(ShowMoreIcon),
            typeof(bool),
            typeof(DetailsEntryColorLayout),
            new PropertyMetadata(false));

        public DetailsEntryColorLayout()
        {
            InitializeComponent();

            // SetResourceReference makes the brush follow the LabelPrimary resource, so a change
            // to that resource updates the text colour. Setting EntryValueColor directly later
            // replaces this reference.
            SetResourceReference(EntryValueColorProperty, "LabelPrimary");
        }
    }
}
