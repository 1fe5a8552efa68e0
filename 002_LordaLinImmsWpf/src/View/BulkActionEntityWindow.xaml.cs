/*
 * Modal window, owned by the main window, that shows a bulk action's entity list and disposes its
 * hosted content when the window itself is disposed.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "BulkActionEntityWindow.BulkActionEntityContent", Modal = true, OwnerId = "MainWindow")]
public sealed partial class BulkActionEntityWindow : WindowView<BulkActionEntityViewModel>
{
    public BulkActionEntityWindow()
    {
        InitializeComponent();
    }

    public override void Dispose()
    {
        // The content is detached before it is disposed, so the window no longer holds it. Content
        // that does not implement IDisposable is only detached.
        var content = BulkActionEntityContent.Content;
        BulkActionEntityContent.Content = null;

        (content as IDisposable)?.Dispose();

        base.Dispose();
    }
}
