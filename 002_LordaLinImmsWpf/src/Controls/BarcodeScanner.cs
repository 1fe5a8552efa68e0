using AForge.Video.DirectShow;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LordaLin.Imms.Wpf.Controls;

public sealed class BarcodeEventArgs : EventArgs
{
    public string Text { get; }

    public BarcodeEventArgs(string text)
    {
        Text = text;
    }
}

public partial class BarcodeScanner
{
    /// <summary>
    /// The pause between decode polls. While a frame waits in the slot, new frames are not queued
    /// for decoding.
    /// </summary>
    private static readonly TimeSpan ScanDelay = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// Set once in the Unloaded handler. It is read by the capture callback and by the decode
    /// thread.
    /// </summary>
    private bool unloaded = false;
    private VideoCaptureDevice? captureDevice;
    private Thread? scanThread;
    /// <summary>
    /// A non-null value means a frame is waiting for decoding. The decode thread owns it and
    /// disposes it.
    /// </summary>
    private System.Drawing.Bitmap? nextFrame;

    /// <summary>
    /// Raised on the decode thread, not the UI thread, so handlers that touch UI must dispatch.
    /// </summary>
    public event EventHandler<BarcodeEventArgs>? BarcodeFound;

    public BarcodeScanner()
    {
        InitializeComponent();

        // Items are sorted by display name, and each Tag holds the moniker string used to open the
        // device.
        var devices = new ListBox
        {
            SelectionMode = SelectionMode.Single,
            ItemsSource = new FilterInfoCollection(FilterCategory.VideoInputDevice)
                .Cast<FilterInfo>()
                .Select(it => new ListBoxItem { Content = it.Name, Tag = it.MonikerString })
                .OrderBy(it => it.Content)
                .ToArray()
        };

        devices.SetResourceReference(Control.BackgroundProperty, "BackgroundMedium");
        devices.SetResourceReference(Control.ForegroundProperty, "LabelPrimary");
        devices.SelectionChanged += OnDeviceSelectionChanged;

        SourceButton.DropDownContent = devices;
        // The source picker is shown only when there is more than one camera to choose from.
        SourceButton.Visibility = devices.Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        if (devices.Items.IsEmpty)
            ErrorMessage.Text = "No camera detected.";

        Loaded += (sender, args) =>
        {
            // Select previously selected device / first device by default
            var deviceId = Imms.App.Services.GetService<AppSettings>()?.BarcodeScannerDeviceId;
            if (deviceId != null)
            {
                // The saved ID is matched against the monikers. If that camera is no longer
                // present, selection falls back to the first camera below.
                var selectedDevice = devices.Items.Cast<ListBoxItem>().FirstOrDefault(it => deviceId.Equals(it.Tag));
                if (selectedDevice != null)
                    devices.SelectedItem = selectedDevice;
            }
            // Setting a selection raises OnDeviceSelectionChanged, which starts capture.
            if (devices.SelectedIndex == -1 && devices.Items.Count > 0)
                devices.SelectedIndex = 0;
        };

        Unloaded += (sender, args) =>
        {
            // Set before stopping so that frames still arriving are ignored and the decode loop
            // exits at its next check.
            unloaded = true;

            // Stop capturing when this window closes
            StopCapturing();
        };
    }

    private void OnDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a newly added item matters, so a change that only removes the selection does
        // nothing.
        var item = e.AddedItems.OfType<ListBoxItem>().FirstOrDefault();
        if (item != null)
        {
            var tag = (string)item.Tag;
            StartCapturing(tag);

            // Save the selected device ID in settings for future use
            var settings = Imms.App.Services.GetService<AppSettings>();
            if (settings != null)
                settings.BarcodeScannerDeviceId = tag;
        }
    }

    private void StopCapturing()
    {
        // Returns at once when nothing is capturing, so repeated calls have no effect.
        if (captureDevice == null)
            return;

        // The frame handler is unhooked before the stop signal, so frames the stopping device
        // still delivers no longer reach OnNewFrame.
        captureDevice.NewFrame -= OnNewFrame;
        if (captureDevice.IsRunning)
            captureDevice.SignalToStop();

        captureDevice = null;
    }

    private void StartCapturing(string moniker)
    {
        // Stop any ongoing preview capturing before we start a new one
        StopCapturing();

        // Start a device capture for the selected device
        captureDevice = new VideoCaptureDevice(moniker);
        captureDevice.NewFrame += OnNewFrame;
        captureDevice.Start();

        // Start the analysis thread
        if (scanThread == null)
        {
            // The decode thread is created once and kept across camera switches. As a background
            // thread, it does not keep the process alive.
            scanThread = new Thread(DecodeFrame) { IsBackground = true };
            scanThread.Start();
        }
    }

    private void OnNewFrame(object? sender, AForge.Video.NewFrameEventArgs args)
    {
        System.Drawing.Bitmap bmp;

        // No need for anything when Unloaded (we are closing and frames are still coming in)
        if (unloaded)
            return;

        try
        {
            // The frame is cloned because it is used after this handler returns, on the UI thread.
            // A second clone goes into nextFrame only when the slot is empty.
            bmp = (System.Drawing.Bitmap)args.Frame.Clone();

            //display the image on the screen
            Dispatcher.InvokeAsync(() =>
            {
                // The clone can be disposed after conversion because BitmapSource.Create copies
                // the pixel buffer.
                Preview.Source = NewBitmapSource(bmp);
                bmp.Dispose();
            });

            // Signal the worker thread that a next frame is available
            if (nextFrame == null)
                nextFrame = (System.Drawing.Bitmap)args.Frame.Clone();
        }
        catch (ObjectDisposedException)
        {
            // Seems we call on a disposed object.
        }
        catch (Exception ex)
        {
            // Other failures are reported and the frame is dropped, so capture goes on.
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    private void DecodeFrame()
    {
        // AutoRotate makes the reader also try rotated orientations of the image.
        var customReader = new ZXing.BarcodeReader() { AutoRotate = true };

        while (!unloaded)
        {
            if (nextFrame != null)
            {
                try
                {
                    // Take the next (pre-cloned) bitmap. Beware that analysis might be expensive.
                    var result = customReader.Decode(new ZXing.BitmapLuminanceSource(nextFrame));
                    if (result != null)
                        BarcodeFound?.Invoke(this, new BarcodeEventArgs(result.Text));
                }
                catch (Exception ex)
                {
                    ExceptionHandler.OnIgnoredException(ex);
                }
                finally
                {
                    // Dispose the clone
                    nextFrame.Dispose();
                    // Clearing the slot lets OnNewFrame hand over the next frame.
                    nextFrame = null;
                }
            }

            // The sleep is skipped once unloading has begun, so the loop ends without delay.
            if (!unloaded)
                Thread.Sleep(ScanDelay);
        }

        // Clean up frame buffer
        nextFrame?.Dispose();
        // Releases a frame that arrived after the last decode pass.
        nextFrame = null;
    }

    private static BitmapSource NewBitmapSource(System.Drawing.Bitmap bmp)
    {
        // Lock the bitmap's bits.  
        var rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
        var data = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);

        // Copies the locked rows into a new BitmapSource. The buffer size is stride × height, for
        // example 1920 × 480 = 921,600 bytes.
        var value = BitmapSource.Create(data.Width, data.Height, bmp.HorizontalResolution, bmp.VerticalResolution, PixelFormats.Bgr24, null, data.Scan0, data.Stride * data.Height, data.Stride);
        bmp.UnlockBits(data);
        return value;
    }
}
