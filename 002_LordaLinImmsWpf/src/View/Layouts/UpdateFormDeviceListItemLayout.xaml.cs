/*
 * One device row of an update form, bound to a DeviceModel: the status text color comes from the
 * model's ARGB value, and the caller supplies the title of the resolve-before entry. Action
 * buttons and a reset callback are added by callers after construction.
 */
using LordaLin.Imms.Wpf.Utilities;
using System.Windows;
using System.Windows.Controls;
using Label = Telerik.Windows.Controls.Label;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class UpdateFormDeviceListItemLayout : UserControl
{
    public Models.BaseUpdateModel.DeviceModel Model { get; }

    public UpdateFormDeviceListItemLayout(Models.BaseUpdateModel.DeviceModel model, string resolveBeforeTitle)
    {
        InitializeComponent();

        this.Model = model ?? throw new ArgumentNullException(paramName: nameof(model));

        this.DataContext = model;

        StatusText.Foreground = ArgbToSolidColorBrushConverter.Convert(argb: model.StatusArgbColor);

        ResolveBeforeContainer.EntryName = resolveBeforeTitle;
    }

    public void ConfigureActions(IEnumerable<Telerik.Windows.Controls.RadButton> buttons)
    {
        // Clearing first means each call replaces the previous buttons rather than adding to them.
        ActionsContainer.Children.Clear();

        foreach (var button in buttons)
        {
            // FindResource throws if ActionButtonStyle cannot be found.
            button.Style = (Style)ActionsContainer.FindResource(resourceKey: "ActionButtonStyle");

            ActionsContainer.Children.Add(element: button);
        }
    }

    public void ConfigureActionReset(Action action)
    {
        // Each call adds one more handler and none is ever removed, so after two calls a single
        // click runs both actions.
        this.ResetButton.Click += (sender, args) => action();
    }
}
