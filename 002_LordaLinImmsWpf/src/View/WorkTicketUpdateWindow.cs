/*
 * Declares a modal form window for a work ticket update, owned by the main window through its
 * presentation attribute; the constructor only loads the markup.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using CommunityToolkit.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View
{
    [WindowPresentation(WindowId = nameof(WorkTicketUpdateWindow), Modal = true, OwnerId = nameof(MainWindow))]
    public sealed partial class WorkTicketUpdateWindow : BaseFormWindow<WorkTicketUpdateViewModel>
    {
        public WorkTicketUpdateWindow()
        {
            InitializeComponent();
        }
    }
}
