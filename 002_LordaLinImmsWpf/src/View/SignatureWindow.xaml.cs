/*
 * Hands the view model a save pre-action that writes the canvas strokes to the model as a PNG
 * stream, or only sets IsSignatureBlank when nothing was drawn.
 */
using System.IO;
using System.Reactive.Disposables;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Signature capture: the strokes drawn on the canvas become the model's PNG bitmap just before
/// the view model validates and saves it.
/// </summary>
[WindowPresentation(WindowId = nameof(SignatureWindow), Modal = true)]
public sealed partial class SignatureWindow : BaseFormWindow<SignatureViewModel>
{
    public SignatureWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        // Set on each view-model change, so whichever view model is current gets the drawing on
        // this canvas.
        ViewModel.SavePreAction = CaptureSignature;
    }

    private Task CaptureSignature()
    {
        var model = ViewModel?.Model;

        if (model is null)
        {
            return Task.CompletedTask;
        }

        // A blank canvas leaves Bitmap as it was and only sets the flag.
        model.IsSignatureBlank = SignatureCanvas.Strokes.Count == 0;

        if (model.IsSignatureBlank)
        {
            return Task.CompletedTask;
        }

        // Rounding up keeps the edges: a width of 300.4 gives 301 pixels, and at 96 DPI one
        // device-independent unit is one pixel.
        var width = (int)Math.Ceiling(SignatureCanvas.ActualWidth);
        var height = (int)Math.Ceiling(SignatureCanvas.ActualHeight);
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(SignatureCanvas);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));

        var stream = new MemoryStream();
        encoder.Save(stream);
        // Rewound so that whoever reads Bitmap starts at the PNG header and not at the end of the
        // stream.
        stream.Position = 0;
        model.Bitmap = stream;

        return Task.CompletedTask;
    }
}
