/*
 * Shows a model's web page in a modal WebView2 window and sends closes the user starts through the
 * view model. Each time the view model changes, the web view's Source is bound again to ModelUri,
 * and the binding is released with the disposables passed in.
 */
using DynamicData;
using System;
using Telerik.Windows;
using Telerik.Windows.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;
using System.Windows.Controls;
using System.Reactive.Linq;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;

namespace LordaLin.Imms.Wpf.View
{
    [WindowPresentation(WindowId = nameof(AccModelWindow), Modal = true, OwnerId = "MainWindow")]
    public sealed partial class AccModelWindow : WindowView<AccModelViewModel>
    {
        /// <summary>
        /// Shown when ModelUri is null, so the web view is never given a null Source.
        /// </summary>
        public static readonly Uri BlankPageUri = new("about:blank");

        public AccModelWindow()
        {
            InitializeComponent();
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            // The converter maps a null ModelUri to about:blank. If ModelUri goes from a page to
            // null, the web view shows the blank page and does not keep the old one.
            this.OneWayBind(ViewModel, vm => vm.ModelUri, v => v.AccModelWebView.Source, uri => uri ?? BlankPageUri)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// A close the user starts is handed to the view model's CloseCommand, which closes the window
        /// through the navigator; that close, marked for release, goes through.
        /// </summary>
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            // With no view model there is no command to route to, so the close goes ahead
            // unchanged.
            if (ViewModel is null || ((IViewModel)ViewModel).Metadata.MarkedForRelease)
            {
                return;
            }

            // Cancelling first keeps the window open; whether it closes is then up to
            // CloseCommand.
            args.Cancel = true;
            ViewModel.CloseCommand.InvokeCommand();
        }
    }
}
