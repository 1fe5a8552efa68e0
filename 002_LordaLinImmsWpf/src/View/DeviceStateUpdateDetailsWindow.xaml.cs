/*
 * This modal window keeps its centre in place when its rendered size changes, by moving its
 * top-left corner by half of each change.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using Models;
    using LordaLin.Imms.Wpf.Utilities;
    using ReactiveUI;
    using ViewModels;
    using LordaLin.Imms.Utilities;

    [WindowPresentation(
        WindowId = "DeviceStateUpdateDetailsWindow",
        Modal = true)]
    public partial class DeviceStateUpdateDetailsWindow : WindowView<DeviceStateUpdateDetailsViewModel>
    {
        public DeviceStateUpdateDetailsWindow()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // For example, if the height grows from 400 to 500, Top moves by (400 - 500) / 2 =
            // -50, which is 50 up. A shrink moves it down. Width works the same way through Left.
            if (sizeInfo.HeightChanged)
                Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            if (sizeInfo.WidthChanged)
                Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }
    }
}
