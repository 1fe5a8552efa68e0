/*
 * Code-behind for a comments section with a header and one name/value entry. The three texts are
 * dependency properties, and EntryContainer takes this control as its data context so its bindings
 * can reach them.
 */
using System.Windows;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class CommentsFormSectionLayout
{
    #region Public Dependency Properties

    public string SectionHeaderText
    {
        get => (string)GetValue(SectionHeaderTextProperty);
        set => SetValue(SectionHeaderTextProperty, value);
    }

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

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty SectionHeaderTextProperty =
        DependencyProperty.Register(
            nameof(SectionHeaderText), typeof(string), typeof(CommentsFormSectionLayout),
            new PropertyMetadata(AppResources.Comments));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty EntryNameProperty =
        DependencyProperty.Register(
            nameof(EntryName), typeof(string), typeof(CommentsFormSectionLayout),
            new PropertyMetadata(AppResources.Comments));

    #endregion

    #region Public Static Fields

    /// <summary>
    /// No default, so EntryValue is null until it is set.
    /// </summary>
    public static readonly DependencyProperty EntryValueProperty =
        DependencyProperty.Register(
            nameof(EntryValue), typeof(string), typeof(CommentsFormSectionLayout));

    #endregion

    #region Public Constructor Methods

    public CommentsFormSectionLayout()
    {
        InitializeComponent();

        // Set after InitializeComponent, because EntryContainer exists only once the XAML has
        // loaded.
        EntryContainer.DataContext = this;
    }

    #endregion
}
