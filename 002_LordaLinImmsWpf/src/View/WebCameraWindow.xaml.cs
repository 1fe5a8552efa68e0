/*
 * Window that shows a live webcam feed. Once the camera control has loaded, it lists capture
 * devices and prefers one whose name contains "Rear" in any case. It then initializes that device
 * with the last listed video format and starts it. The switch button moves to another device, and
 * closing the window stops and disposes the camera, ignoring errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Utilities;
using Telerik.Windows.MediaFoundation;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for WebCameraWindow.xaml
/// </summary>
public sealed partial class WebCameraWindow : Window
{
	private const string RearCameraMarker = "Rear";
	private MediaFoundationDeviceInfo? videoDevice;

	/// <summary>
	/// Starts empty, so a switch click before devices are listed finds nothing and shows the
	/// couldn't-find-camera message.
	/// </summary>
	private ICollection<MediaFoundationDeviceInfo> videoDevices = ArraySegment<MediaFoundationDeviceInfo>.Empty;

	/// <summary>
	/// Invoked when device access throws UnauthorizedAccessException during start-up; it may be
	/// null.
	/// </summary>
	public Action UnauthorizedAccessExceptionThrown;

	public WebCameraWindow()
	{
		InitializeComponent();

		WebCam.Loaded += InitAndStart;
		Closed += OnClosed;
	}

	private void OnClosed( object sender, EventArgs e )
	{
		Closed -= OnClosed;
		WebCam.Loaded -= InitAndStart;
		try
		{
			SafeStopWebCam();
			WebCam.Dispose();
		}
		catch
		{
		}
	}

	private void SafeStopWebCam()
	{
		try
		{
			WebCam.Stop();
		}
		catch
		{
		}
	}

	private void InitAndStart( object sender, RoutedEventArgs routedEventArgs )
	{
		WebCam.Loaded -= InitAndStart;

		try
		{
			videoDevices = Telerik.Windows.Controls.RadWebCam.GetVideoCaptureDevices();
			videoDevice = videoDevices.FirstOrDefault( d => d.FriendlyName.Contains( RearCameraMarker, StringComparison.OrdinalIgnoreCase ) ) ?? videoDevices.FirstOrDefault();

			// Hidden, rather than Collapsed, keeps the button's layout space when there are zero
			// or one devices.
			CameraSwitchButton.Visibility = videoDevices.Count > 1 ? Visibility.Visible : Visibility.Hidden;

			if( videoDevice is null )
			{
				return;
			}

			WebCam.Initialize( videoDevice, Telerik.Windows.Controls.RadWebCam.GetVideoFormats( videoDevice, false ).Last() );
			WebCam.Start();
		}
		catch( UnauthorizedAccessException )
		{
			UnauthorizedAccessExceptionThrown?.Invoke();
		}
	}

	private void CameraSwitchButton_OnClick( object sender, RoutedEventArgs e )
	{
		// Picks the first listed device that is not the current one: with devices A, B and C and B
		// current it picks A, and with A current it picks B.
		var device = videoDevices.FirstOrDefault( it => ReferenceEquals( it, videoDevice ) == false );
		if( device is null )
		{
			Imms.App.Services.GetRequiredService<IViewModelNavigator>().NavigateMessage( AppResources.CouldntFindCamera ).RunAndForget();
			return;
		}

		videoDevice = device;
		SafeStopWebCam();
		WebCam.Initialize( videoDevice, Telerik.Windows.Controls.RadWebCam.GetVideoFormats( videoDevice, false ).Last() );
		WebCam.Start();
	}
}
