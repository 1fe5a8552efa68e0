/*
 * Attached properties that let a TextBlock show a date string and swap to a shorter fallback text
 * when the full one does not fit its row. Setting any of the four text properties hooks the
 * TextBlock's Loaded and SizeChanged events. Setting either measurement element subscribes to that
 * element's SizeChanged and keeps the subscription in a hidden attached slot. Every trigger
 * funnels into UpdateText, which builds the full text through ListDateDisplayText.FormatFullText,
 * works out the usable width and then picks the full text, the first fallback or the second
 * fallback. All state lives in attached values on each TextBlock, so one static class serves any
 * number of cells.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.Utilities;

public static class ListDateTextBlock
{
    /// <summary>
    /// Raw value handed to ListDateDisplayText.FormatFullText together with TimeZoneOffset. All
    /// four text properties share OnTextPropertyChanged, so changing any of them re-fits the text
    /// at once.
    /// </summary>
    public static readonly DependencyProperty FullTextProperty = DependencyProperty.RegisterAttached(
        "FullText",
        typeof(string),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(string), OnTextPropertyChanged));

    public static readonly DependencyProperty TimeZoneOffsetProperty = DependencyProperty.RegisterAttached(
        "TimeZoneOffset",
        typeof(string),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(string), OnTextPropertyChanged));

    /// <summary>
    /// First shorter alternative, used when the formatted full text is too wide. SecondFallbackText
    /// is the last resort; GetFittedText holds the order in which they are tried.
    /// </summary>
    public static readonly DependencyProperty FallbackTextProperty = DependencyProperty.RegisterAttached(
        "FallbackText",
        typeof(string),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(string), OnTextPropertyChanged));

    public static readonly DependencyProperty SecondFallbackTextProperty = DependencyProperty.RegisterAttached(
        "SecondFallbackText",
        typeof(string),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(string), OnTextPropertyChanged));

    /// <summary>
    /// Element (e.g. the cell root Grid) whose ActualWidth is the total width available to
    /// the text and the reserved-width element. Falls back to the TextBlock's own ActualWidth
    /// when not set. Subscribes a SizeChanged handler so the fitted text is re-evaluated when
    /// it resizes.
    /// </summary>
    public static readonly DependencyProperty AvailableWidthElementProperty = DependencyProperty.RegisterAttached(
        "AvailableWidthElement",
        typeof(FrameworkElement),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(FrameworkElement), OnMeasurementElementChanged));

    /// <summary>
    /// Element holding priority content laid out outside this TextBlock (e.g. the date-type
    /// icon); its measured width is subtracted from the available width. Subscribes a
    /// SizeChanged handler so the fallback re-evaluates after it has had real dimensions
    /// (it can load after the TextBlock's own first measurement).
    /// </summary>
    public static readonly DependencyProperty ReservedWidthElementProperty = DependencyProperty.RegisterAttached(
        "ReservedWidthElement",
        typeof(FrameworkElement),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(FrameworkElement), OnMeasurementElementChanged));

    /// <summary>
    /// Hidden per-TextBlock slots that remember the SizeChanged handler attached to each
    /// measurement element, so that replacing or clearing the element can detach the handler added
    /// for the previous one.
    /// </summary>
    private static readonly DependencyProperty AvailableWidthElementSubscriptionProperty = DependencyProperty.RegisterAttached(
        "AvailableWidthElementSubscription",
        typeof(ElementSubscription),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(PropertyChangedCallback)));

    private static readonly DependencyProperty ReservedWidthElementSubscriptionProperty = DependencyProperty.RegisterAttached(
        "ReservedWidthElementSubscription",
        typeof(ElementSubscription),
        typeof(ListDateTextBlock),
        new PropertyMetadata(default(PropertyChangedCallback)));

    public static string? GetFullText(TextBlock element)
    {
        return (string?)element.GetValue(FullTextProperty);
    }

    public static void SetFullText(TextBlock element, string? value)
    {
        element.SetValue(FullTextProperty, value);
    }

    public static string? GetTimeZoneOffset(TextBlock element)
    {
        return (string?)element.GetValue(TimeZoneOffsetProperty);
    }

    public static void SetTimeZoneOffset(TextBlock element, string? value)
    {
        element.SetValue(TimeZoneOffsetProperty, value);
    }

    public static string? GetFallbackText(TextBlock element)
    {
        return (string?)element.GetValue(FallbackTextProperty);
    }

    public static void SetFallbackText(TextBlock element, string? value)
    {
        element.SetValue(FallbackTextProperty, value);
    }

    public static string? GetSecondFallbackText(TextBlock element)
    {
        return (string?)element.GetValue(SecondFallbackTextProperty);
    }

    public static void SetSecondFallbackText(TextBlock element, string? value)
    {
        element.SetValue(SecondFallbackTextProperty, value);
    }

    public static FrameworkElement? GetAvailableWidthElement(TextBlock element)
    {
        return (FrameworkElement?)element.GetValue(AvailableWidthElementProperty);
    }

    public static void SetAvailableWidthElement(TextBlock element, FrameworkElement? value)
    {
        element.SetValue(AvailableWidthElementProperty, value);
    }

    public static FrameworkElement? GetReservedWidthElement(TextBlock element)
    {
        return (FrameworkElement?)element.GetValue(ReservedWidthElementProperty);
    }

    public static void SetReservedWidthElement(TextBlock element, FrameworkElement? value)
    {
        element.SetValue(ReservedWidthElementProperty, value);
    }

    private static void OnTextPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        if (dependencyObject is not TextBlock textBlock)
            return;

        // Removing before adding keeps exactly one handler per TextBlock even though this runs on
        // every change of any text property. The handlers are static methods, so -= matches the
        // earlier +=.
        textBlock.SizeChanged -= TextBlockOnSizeChanged;
        textBlock.SizeChanged += TextBlockOnSizeChanged;
        textBlock.Loaded -= TextBlockOnLoaded;
        textBlock.Loaded += TextBlockOnLoaded;

        UpdateText(textBlock);
    }

    private static void OnMeasurementElementChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        if (dependencyObject is not TextBlock textBlock)
            return;

        // Both element properties share this callback, and the property that changed decides which
        // subscription slot is used.
        DependencyProperty subscriptionKey = ReferenceEquals(args.Property, AvailableWidthElementProperty)
            ? AvailableWidthElementSubscriptionProperty
            : ReservedWidthElementSubscriptionProperty;

        // Detaching the old subscription first stops the previous element from re-fitting this
        // TextBlock after it has been replaced or cleared.
        if (textBlock.GetValue(subscriptionKey) is ElementSubscription existing)
        {
            existing.Detach();
            textBlock.ClearValue(subscriptionKey);
        }

        if (args.NewValue is FrameworkElement element)
        {
            // The lambda captures this TextBlock, so a resize of the measurement element re-fits
            // only the TextBlock it belongs to.
            SizeChangedEventHandler handler = (_, _) => UpdateText(textBlock);
            element.SizeChanged += handler;
            textBlock.SetValue(subscriptionKey, new ElementSubscription(element, handler));
        }

        UpdateText(textBlock);
    }

    private static void TextBlockOnLoaded(object sender, RoutedEventArgs args)
    {
        if (sender is TextBlock textBlock)
            UpdateText(textBlock);
    }

    private static void TextBlockOnSizeChanged(object sender, SizeChangedEventArgs args)
    {
        if (sender is TextBlock textBlock)
            UpdateText(textBlock);
    }

    private static void UpdateText(TextBlock textBlock)
    {
        string fullText = ListDateDisplayText.FormatFullText(GetFullText(textBlock), GetTimeZoneOffset(textBlock));
        string? fallbackText = GetFallbackText(textBlock);
        string? secondFallbackText = GetSecondFallbackText(textBlock);
        bool usesRowMeasurement = UsesRowMeasurement(textBlock);
        double availableWidth = GetAvailableWidth(textBlock);

        // The full text is shown unchanged when it is blank, when neither fallback differs from
        // it, or when there is no row measurement and the TextBlock's width is not yet known (0
        // before layout). With row measurement, a non-positive width still reaches GetFittedText,
        // which then prefers the first fallback.
        if (string.IsNullOrWhiteSpace(fullText) ||
            !HasFallback(fullText, fallbackText, secondFallbackText) ||
            (!usesRowMeasurement && availableWidth <= 0))
        {
            textBlock.Text = fullText;
            return;
        }

        textBlock.Text = GetFittedText(textBlock, fullText, fallbackText, secondFallbackText, availableWidth);
    }

    private static bool HasFallback(string fullText, string? fallbackText, string? secondFallbackText)
    {
        return CanUseFallback(fallbackText, fullText) || CanUseFallback(secondFallbackText, fullText);
    }

    private static string GetFittedText(TextBlock textBlock, string fullText, string? fallbackText, string? secondFallbackText, double availableWidth)
    {
        // This case is only reached through row measurement, for example a total of 40 minus a
        // reserved 48 gives -8. Nothing can be measured then, so the first fallback is used
        // whenever it is usable.
        if (availableWidth <= 0)
            return CanUseFallback(fallbackText, fullText) ? fallbackText! : fullText;

        if (MeasureTextWidth(textBlock, fullText) <= availableWidth)
            return fullText;

        // The first fallback is chosen if it fits, or if the second fallback is blank or equal to
        // it, since nothing shorter exists. Example: with 80 available, a full text of 120 and a
        // fallback of 90 plus a distinct second fallback, this test fails and the second fallback
        // is returned without being measured.
        if (CanUseFallback(fallbackText, fullText) && (MeasureTextWidth(textBlock, fallbackText!) <= availableWidth || !CanUseFallback(secondFallbackText, fallbackText)))
            return fallbackText!;

        return CanUseFallback(secondFallbackText, fullText) ? secondFallbackText! : fullText;
    }

    /// <summary>
    /// A fallback counts only if it is non-blank and differs from the text it would replace.
    /// </summary>
    private static bool CanUseFallback(string? fallbackText, string currentText)
    {
        return !string.IsNullOrWhiteSpace(fallbackText) && fallbackText != currentText;
    }

    /// <summary>
    /// Both elements are required. With only one of them, the width comes from the TextBlock
    /// itself, as in GetAvailableWidth.
    /// </summary>
    private static bool UsesRowMeasurement(TextBlock textBlock)
    {
        return GetAvailableWidthElement(textBlock) != null && GetReservedWidthElement(textBlock) != null;
    }

    private static double GetAvailableWidth(TextBlock textBlock)
    {
        FrameworkElement? availableWidthElement = GetAvailableWidthElement(textBlock);
        FrameworkElement? reservedWidthElement = GetReservedWidthElement(textBlock);
        if (availableWidthElement == null || reservedWidthElement == null)
            return textBlock.ActualWidth;

        double totalWidth = availableWidthElement.ActualWidth;
        // Before layout the row element reports 0, so the TextBlock's own width is used instead.
        if (totalWidth <= 0)
            return textBlock.ActualWidth;

        // Example: a row of 200 with a reserved element of 24 and margins of 4 and 4 leaves 200 -
        // 32 = 168. The result can be zero or negative.
        return totalWidth - GetOuterWidth(reservedWidthElement);
    }

    private static double GetOuterWidth(FrameworkElement element)
    {
        // ActualWidth stays 0 until the element is arranged, so the size from its measure pass is
        // used in the meantime.
        double width = element.ActualWidth > 0 ? element.ActualWidth : element.DesiredSize.Width;
        return width + element.Margin.Left + element.Margin.Right;
    }

    private static double MeasureTextWidth(TextBlock textBlock, string text)
    {
        Typeface typeface = new(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
        // Passing the DPI makes the FormattedText metrics match the display scaling the TextBlock
        // is rendered at.
        DpiScale dpi = VisualTreeHelper.GetDpi(textBlock);
        FormattedText formattedText = new(
            text,
            CultureInfo.CurrentUICulture,
            textBlock.FlowDirection,
            typeface,
            textBlock.FontSize,
            textBlock.Foreground,
            dpi.PixelsPerDip);

        // The TextBlock's padding is added so the result is comparable with widths that include
        // it. Trailing spaces are counted as well.
        return formattedText.WidthIncludingTrailingWhitespace + textBlock.Padding.Left + textBlock.Padding.Right;
    }

    /// <summary>
    /// Keeps the element and the exact delegate instance, so Detach removes the same handler that
    /// was added.
    /// </summary>
    private sealed class ElementSubscription(FrameworkElement element, SizeChangedEventHandler handler)
    {
        public void Detach()
        {
            element.SizeChanged -= handler;
        }
    }
}
