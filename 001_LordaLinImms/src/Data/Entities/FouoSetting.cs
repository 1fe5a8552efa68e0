using System.Drawing;
using System.Linq;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
///     Specifies if/how the watermark is applied to a document or application window.
/// </summary>
[Owned]
public class FouoSetting : DataComponent
{
	private string? color;
	private bool enabled;
	private string? text;
	private string? backgroundColor;
	private string? printoutFooterText;
	private string? downloadWarning;
	private bool printBeforeAfterDataRows;
	private bool appendFilenamePrefix;
	private bool appendFilenameSuffix;
	private bool watermarkInApp;
	private bool watermarkOnExport;

	/// <summary>
	///     The color pattern to use for the watermark, as comma-separated R,G,B or A,R,G,B channel values.
	/// </summary>
	public string? Color
	{
		get => color;
		set => SetProperty(ref color, value);
	}

	/// <summary>
	///     Indicates whether or not the watermark is enabled (so that it applies).
	/// </summary>
	public bool Enabled
	{
		get => enabled;
		set => SetProperty(ref enabled, value);
	}

	/// <summary>
	///     The text to be watermarked over controls and printouts.
	/// </summary>
	public string? Text
	{
		get => text;
		set => SetProperty(ref text, value);
	}

	/// <summary>
	///     The color pattern to use for the background (if different).
	/// </summary>
	public string? BackgroundColor
	{
		get => backgroundColor;
		set => SetProperty(ref backgroundColor, value);
	}

	/// <summary>
	///     Text to be appended to the footer for all printouts.
	/// </summary>
	public string? PrintoutFooterText
	{
		get => printoutFooterText;
		set => SetProperty(ref printoutFooterText, value);
	}

	/// <summary>
	///     Optional [dis]claimer or warning text to be shown to the user before downloading a file marked with this watermark.
	/// </summary>
	public string? DownloadWarning
	{
		get => downloadWarning;
		set => SetProperty(ref downloadWarning, value);
	}

	/// <summary>
	///     Flag to indicate if this watermark should be printed above and below printouts generated within the native
	///     application.
	/// </summary>
	public bool PrintBeforeAfterDataRows
	{
		get => printBeforeAfterDataRows;
		set => SetProperty(ref printBeforeAfterDataRows, value);
	}

	/// <summary>
	///     Flag to indicate if the watermark text should be placed before other text when generating a filename for a downloaded
	///     output or file.
	/// </summary>
	public bool AppendFilenamePrefix
	{
		get => appendFilenamePrefix;
		set => SetProperty(ref appendFilenamePrefix, value);
	}

	/// <summary>
	///     Flag to indicate if the watermark text should be placed after other text when generating a filename for a downloaded
	///     output or file.
	/// </summary>
	public bool AppendFilenameSuffix
	{
		get => appendFilenameSuffix;
		set => SetProperty(ref appendFilenameSuffix, value);
	}

	/// <summary>
	///     Flag to indicate if the watermark should be applied to the native application window when viewing content marked with
	///     this watermark.
	/// </summary>
	public bool WatermarkInApp
	{
		get => watermarkInApp;
		set => SetProperty(ref watermarkInApp, value);
	}

	/// <summary>
	///     Flag to indicate if the watermark should also be applied to files or output downloaded from the native application
	///     window.
	/// </summary>
	public bool WatermarkOnExport
	{
		get => watermarkOnExport;
		set => SetProperty(ref watermarkOnExport, value);
	}

	/// <summary>
	///     The <see cref="Color"/> property value parsed into an ARGB-32 int value. Defaults to
	///     <see cref="System.Drawing.Color.Green"/>.
	/// </summary>
	public int ColorArgb => ParseColor(Color, System.Drawing.Color.Green);

	/// <summary>
	///     The <see cref="BackgroundColor"/> property value parsed into an ARGB-32 int value. Defaults to
	///     <see cref="System.Drawing.Color.White"/>.
	/// </summary>
	public int BackgroundColorArgb => ParseColor(BackgroundColor, System.Drawing.Color.White);

	/// <summary>
	/// Turns a comma-separated channel string into an ARGB int. Three channels are read as R,G,B
	/// with full opacity, and four channels are read as A,R,G,B. Any other channel count gives the
	/// default. A null string also gives the default.
	/// </summary>
	private static int ParseColor(string? colorString, System.Drawing.Color defaultColor)
	{
		// Each piece must parse as a byte (0-255), and pieces that don't are dropped before
		// counting. So "255,abc,0,0" still yields three channels and becomes R=255,G=0,B=0.
		// "300,0,0" keeps only two channels and falls back to the default.
		var channels = colorString?.Split(',')
			.Select(channel => byte.TryParse(channel, out var byteVal) ? (int?) byteVal : null)
			.Where(channel => channel.HasValue)
			.ToArray();
		// Null-conditional Length is null when the input string is null, so the discard arm
		// returns the default.
		return channels?.Length switch
		{
			3 => System.Drawing.Color.FromArgb(channels[0]!.Value, channels[1]!.Value, channels[2]!.Value).ToArgb(),
			4 => System.Drawing.Color.FromArgb(channels[0]!.Value, channels[1]!.Value, channels[2]!.Value, channels[3]!.Value).ToArgb(),
			_ => defaultColor.ToArgb()
		};
	}
}
