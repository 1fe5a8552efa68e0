/*
 * Hosts the device asset transition form as a modal window on the shared base form window, with no
 * logic of its own.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "DeviceAssetTransitionWindow", Modal = true)]
public sealed partial class DeviceAssetTransitionWindow : BaseFormWindow<DeviceAssetTransitionViewModel>
{
	public DeviceAssetTransitionWindow()
	{
		InitializeComponent();
	}
}
