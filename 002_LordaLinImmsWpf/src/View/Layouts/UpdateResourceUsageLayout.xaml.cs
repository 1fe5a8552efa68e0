/*
 * Displays a ResourceUsageModel by making it the DataContext, and keeps it in Model; a null model
 * throws.
 */
using System.Windows.Controls;
using Label = Telerik.Windows.Controls.Label;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class UpdateResourceUsageLayout : UserControl
{
    public Models.ResourceUsageModel Model { get; }

    public UpdateResourceUsageLayout(Models.ResourceUsageModel model)
    {
        InitializeComponent();

        this.Model = model ?? throw new ArgumentNullException(paramName: nameof(model));

        this.DataContext = model;
    }
}
