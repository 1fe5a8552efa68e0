/*
 * A WPF list row that can be built from one of three models: a state update, a task or an optional
 * task template. Each constructor fills the same set of XAML parts (a colour bar, a form icon, and
 * name, date and status texts), collapsing the parts its model has no value for. Each then applies
 * the shared update switch and sets the model as DataContext. Clicks are forwarded straight from
 * the inner Button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LordaLin.Imms.Models;
using LordaLin.Imms.Wpf.Utilities;
using ArgbToSolidColorBrushConverter = LordaLin.Imms.Wpf.Utilities.ArgbToSolidColorBrushConverter;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class WorkflowListItemLayout : UserControl
{
    /// <summary>
    /// Handlers are attached to the inner Button itself, so a row built with canUpdate false raises
    /// no Click.
    /// </summary>
    public event RoutedEventHandler Click
    {
        add => Button.Click += value;
        remove => Button.Click -= value;
    }

    /// <summary>
    /// A state update puts its user name in the status slot.
    /// </summary>
    public WorkflowListItemLayout(WorkflowListModel.StateUpdateModel model, bool canUpdate = true)
    {
        InitializeComponent();

        StatusColorRectangle.Fill = ArgbToSolidColorBrushConverter.Convert(model.StateArgbColor);
        NameTextBlock.Text = model.Name;
        DateTextBlock.Text = model.Date;
        StatusTextBlock.Text = model.User;
        ConfigureMutationAffordance(canUpdate);

        // Undone updates lose the colour bar and user name, and their name is dimmed to 0.6
        // opacity and struck through.
        if (model.IsUndone)
        {
            StatusColorRectangle.Visibility = Visibility.Collapsed;
            NameTextBlock.Opacity = 0.6;
            NameTextBlock.TextDecorations = TextDecorations.Strikethrough;
            StatusTextBlock.Visibility = Visibility.Collapsed;
        }

        DataContext = model;
    }

    /// <summary>
    /// The status bar, date and status text show only when the task supplies them.
    /// </summary>
    public WorkflowListItemLayout(TaskModel model, bool canUpdate = true)
    {
        InitializeComponent();

        StatusColorRectangle.Fill = Wpf.Utilities.ArgbToSolidColorBrushConverter.Convert(model.StatusArgbColor);
        StatusColorRectangle.Visibility = model.ShouldShowStatus ? Visibility.Visible : Visibility.Collapsed;
        // A FormType of None hides the icon, but its geometry is still converted.
        FormIconControl.Visibility = model.FormType != Data.Extensions.WorkFormType.None
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormIconControl.IconGeometry =
            (Geometry)new WorkFormTypeToIconConverter().Convert(model.FormType, typeof(Geometry), null,
                System.Globalization.CultureInfo.CurrentCulture);
        NameTextBlock.Text = model.Name;

        // Tasks outside the workflow are italic, and inactive tasks are dimmed to the same 0.6
        // opacity as undone updates, but without strikethrough.
        if (model.NotInWorkflow)
            NameTextBlock.FontStyle = FontStyles.Italic;

        DateTextBlock.Text = model.Date;
        DateTextBlock.Visibility =
            model.Date is not null ? Visibility.Visible : Visibility.Collapsed;
        StatusTextBlock.Text = model.Status;
        StatusTextBlock.Visibility = model.Status is not null
            ? Visibility.Visible
            : Visibility.Collapsed;
        ConfigureMutationAffordance(canUpdate);

        if (!model.IsActive)
            NameTextBlock.Opacity = 0.6;

        DataContext = model;
    }

    /// <summary>
    /// Template rows never show the colour bar or date. The status slot holds Properties, and it
    /// collapses when Properties is null.
    /// </summary>
    public WorkflowListItemLayout(WorkflowListModel.OptionalTaskTemplateModel model, bool canUpdate = true)
    {
        InitializeComponent();

        StatusColorRectangle.Visibility = Visibility.Collapsed;
        FormIconControl.Visibility = model.FormType != Data.Extensions.WorkFormType.None
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormIconControl.IconGeometry =
            (Geometry)new WorkFormTypeToIconConverter().Convert(model.FormType, typeof(Geometry), null,
                System.Globalization.CultureInfo.CurrentCulture);
        NameTextBlock.Text = model.Name;
        DateTextBlock.Visibility = Visibility.Collapsed;
        StatusTextBlock.Text = model.Properties;
        StatusTextBlock.Visibility = model.Properties is not null
            ? Visibility.Visible
            : Visibility.Collapsed;
        ConfigureMutationAffordance(canUpdate);
        DataContext = model;
    }

    /// <summary>
    /// When canUpdate is false the "more" image is hidden, and the button is disabled and taken out
    /// of focus and tab order.
    /// </summary>
    private void ConfigureMutationAffordance(bool canUpdate)
    {
        MoreImage.Visibility = canUpdate ? Visibility.Visible : Visibility.Collapsed;
        Button.IsEnabled = canUpdate;
        Button.Focusable = canUpdate;
        Button.IsTabStop = canUpdate;
    }
}
