/*
 * Shows FullText in a TextBlock and replaces the middle with "..." when the text does not fit the
 * available width. A wrapping tooltip shows the full text only when something was cut. The
 * displayed text is recomputed whenever FullText or the rendered size changes. A binary search
 * finds the largest number of kept characters whose head-ellipsis-tail form still measures within
 * the width. The automation name always carries the full text.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace LordaLin.Imms.Wpf.Controls;

public sealed class MiddleTruncatingTextBlock : TextBlock
{
	private const string Ellipsis = "...";
	/// <summary>
	/// Subtracted from the width to leave slack between FormattedText measurement and the text as
	/// actually rendered.
	/// </summary>
	private const double TextRenderTolerance = 2d;

	public static readonly DependencyProperty FullTextProperty =
		DependencyProperty.Register(
			nameof(FullText),
			typeof(string),
			typeof(MiddleTruncatingTextBlock),
			new PropertyMetadata(string.Empty, OnFullTextChanged)
		);

	public string FullText
	{
		get => (string)GetValue(FullTextProperty);
		set => SetValue(FullTextProperty, value);
	}

	protected override void OnInitialized(EventArgs e)
	{
		TextBlock contentTextBlock = new TextBlock
		{
			TextWrapping = TextWrapping.Wrap,
		};
		contentTextBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(FullText)) { Source = this });

		StackPanel container = new StackPanel();
		container.Children.Add(contentTextBlock);
		ToolTip = container;

		base.OnInitialized(e);
	}

	protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
	{
		base.OnRenderSizeChanged(sizeInfo);
		UpdateDisplayedText();
	}

	protected override void OnToolTipOpening(ToolTipEventArgs e)
	{
		// The tooltip is cancelled when nothing was truncated.
		e.Handled = Text == FullText;
	}

	private static void OnFullTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		MiddleTruncatingTextBlock textBlock = (MiddleTruncatingTextBlock)d;

		// Preserve semantic names for screen readers even when visual text is ellipsized.
		textBlock.SetCurrentValue(AutomationProperties.NameProperty, textBlock.FullText ?? string.Empty);
		textBlock.UpdateDisplayedText();
		// Runs again at Loaded priority because the width may still be zero when FullText is first
		// set, and at zero width the full text is shown.
		textBlock.Dispatcher.BeginInvoke(
			DispatcherPriority.Loaded,
			new Action(textBlock.UpdateDisplayedText)
		);
	}

	private void UpdateDisplayedText()
	{
		var fullText = FullText ?? string.Empty;
		var availableTextWidth = Math.Max(
			0D,
			ActualWidth - Padding.Left - Padding.Right - TextRenderTolerance
		);

		// A zero width means the control is not laid out yet, so the full text is shown instead of
		// just an ellipsis.
		if (ActualWidth <= 0 ||
			string.IsNullOrEmpty(fullText) ||
			MeasureText(fullText) <= availableTextWidth)
		{
			SetDisplayedText(fullText);
			return;
		}

		var maximumKeptCharacters = GetMaximumKeptCharacters(fullText, availableTextWidth);
		// Even one kept character plus the ellipsis is too wide, so only the ellipsis is shown.
		if (maximumKeptCharacters <= 0)
		{
			SetDisplayedText(Ellipsis);
			return;
		}

		// Odd counts favor the head. For example, 5 kept characters of "ABCDEFGHIJ" gives
		// "ABC...IJ".
		var leadingLength = (maximumKeptCharacters + 1) / 2;
		var trailingLength = maximumKeptCharacters / 2;
		var trailingText = trailingLength == 0 ? string.Empty : fullText[^trailingLength..];
		SetDisplayedText(fullText[..leadingLength] + Ellipsis + trailingText);
	}

	private void SetDisplayedText(string text)
	{
		// Skips equal values to avoid needless property changes and relayout; SetCurrentValue
		// leaves any binding on Text in place.
		if (Text != text)
		{
			SetCurrentValue(TextProperty, text);
		}
	}

	/// <summary>
	/// Returns the largest k in [0, Length] for which CanFit holds, assuming fit shrinks as k
	/// grows. The candidate rounds up so the loop always narrows; for example, bounds 0..10 try 5
	/// first.
	/// </summary>
	private int GetMaximumKeptCharacters(string fullText, double availableTextWidth)
	{
		int lowerBound = 0;
		int upperBound = fullText.Length;

		while (lowerBound < upperBound)
		{
			int candidate = (lowerBound + upperBound + 1) / 2;
			if (CanFit(fullText, candidate, availableTextWidth))
			{
				lowerBound = candidate;
			}
			else
			{
				upperBound = candidate - 1;
			}
		}

		return lowerBound;
	}

	private bool CanFit(string fullText, int keptCharacters, double availableTextWidth)
	{
		var leadingLength = (keptCharacters + 1) / 2;
		var trailingLength = keptCharacters / 2;
		var trailingText = trailingLength == 0 ? string.Empty : fullText[^trailingLength..];
		var candidate = fullText[..leadingLength] + Ellipsis + trailingText;

		return MeasureText(candidate) <= availableTextWidth;
	}

	private double MeasureText(string text)
	{
		var formattedText = new FormattedText(
			text,
			System.Globalization.CultureInfo.CurrentUICulture,
			FlowDirection,
			new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
			FontSize,
			Foreground,
			VisualTreeHelper.GetDpi(this).PixelsPerDip
		);

		// Trailing spaces are counted because they still take room in the display.
		return formattedText.WidthIncludingTrailingWhitespace;
	}
}
