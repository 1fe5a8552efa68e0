/*
 * Shows an activity list whose bindings resolve against the supplied model, which is exposed as
 * Model and set as the DataContext.
 */
using System.Windows.Controls;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for UpdateActivityLayout.xaml
/// </summary>
public sealed partial class UpdateActivityLayout : UserControl
{
    public ActivityListModel Model { get; }

    public UpdateActivityLayout(ActivityListModel model)
    {
        InitializeComponent();
        Model = model ?? throw new ArgumentNullException(nameof(model));
        DataContext = Model;
    }
}
