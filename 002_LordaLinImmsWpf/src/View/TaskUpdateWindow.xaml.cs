/*
 * Code-behind for a modal window registered under TaskUpdateWindowId over a TaskUpdateViewModel;
 * it only builds its XAML content.
 */
using System.Windows.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for TaskUpdateWindow.xaml
/// </summary>
[WindowPresentation( WindowId = ViewDef.TaskUpdateWindowId, Modal = true )]
public partial class TaskUpdateWindow : WindowView<TaskUpdateViewModel>
{
	public TaskUpdateWindow()
	{
		InitializeComponent();
	}
}
