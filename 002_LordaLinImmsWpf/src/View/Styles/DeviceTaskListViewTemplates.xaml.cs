/*
 * Handles status button clicks in the device task list templates by sending the clicked row's task
 * to the owning list view's status-tap command.
 */
using System.Windows;
using Telerik.Windows.Controls;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Styles;

public partial class DeviceTaskListViewTemplates : ResourceDictionary
{
    private void StatusButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Only a RadButton whose row context is a TaskListModel goes on; any other click is
        // ignored.
        if (sender is not RadButton button || button.DataContext is not Imms.Models.TaskListModel model)
            return;

        // A resource dictionary has no view model of its own, so the owning list view is found by
        // walking up the visual tree from the button.
        var listView = button.ParentOfType<DeviceTaskListView>();

        if (listView == null)
            return;

        var viewModel = listView.ViewModel;

        if (viewModel == null)
            return;

        viewModel.HandleStatusTapCommand.InvokeCommand(model);
    }
}
