/*
 * Modal window, owned by the main window, that keeps its center fixed when its rendered size
 * changes.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System.Windows;
    using LordaLin.Imms.ViewModels;
    using LordaLin.Imms.Wpf.Utilities;
    using ReactiveUI;

    [WindowPresentation(WindowId = "CasePendingFormTasksWindow", Modal = true, OwnerId = "MainWindow")]
    public sealed partial class CasePendingFormTasksWindow : WindowView<CasePendingFormTasksViewModel>
    {
        public CasePendingFormTasksWindow()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (sizeInfo.HeightChanged)
            {
                // Moving by half the change keeps the center in place: growing from 600 to 800
                // high reduces Top by 100, and shrinking raises it.
                this.Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            }

            if (sizeInfo.WidthChanged)
            {
                this.Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
            }
        }
    }
}
