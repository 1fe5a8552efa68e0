/*
 * Adds a right-click Copy context menu to the attached element, which copies the text of the
 * TextBlock that was under the pointer. On a right-button press the behavior records that element
 * and enables the menu item only when IsEnabled is true and the element yields non-empty text. A
 * click on the item then reads the recorded element's text and writes it to the clipboard,
 * retrying a few times if the clipboard is busy. The element field is the state the press handler
 * leaves for the click handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using Splat;
using Microsoft.Xaml.Behaviors;
using Microsoft.Extensions.Logging;
// ReSharper disable PrivateFieldCanBeConvertedToLocalVariable

namespace LordaLin.Imms.Wpf.View.Behaviors;

public sealed class CopyTextBehavior : Behavior<FrameworkElement>
{
    /// <summary>
    /// It is registered without metadata, so it defaults to false and the menu item stays disabled
    /// until IsEnabled is set to true.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(CopyTextBehavior));

    private readonly ILogger logger = Imms.Diagnostics.Logging.GetLogger<CopyTextBehavior>();

    public bool IsEnabled
    {
        get => (bool) GetValue(IsEnabledProperty);
        set => SetValue(IsEnabledProperty, value);
    }

    private MenuItem menuItem;
    private IInputElement element;

    protected override void OnAttached()
    {
        base.OnAttached();
        
        menuItem = new MenuItem
        {
            Header = AppResources.Copy,
            Icon = new SegoeGlyph { Glyph = "\uE8C8" },
        };

        menuItem.Click += MenuItemOnClick;
        
        // This replaces any context menu the element already had with one that holds only the copy
        // item.
        AssociatedObject.ContextMenu = new ContextMenu();
        AssociatedObject.ContextMenu.Items.Add(this.menuItem);
        AssociatedObject.PreviewMouseRightButtonDown += AssociatedObjectOnPreviewMouseRightButtonDown;
    }
    
    protected override void OnDetaching()
    {
        base.OnDetaching();
        menuItem.Click -= MenuItemOnClick;
        AssociatedObject.PreviewMouseRightButtonDown -= AssociatedObjectOnPreviewMouseRightButtonDown;
    }

    private void MenuItemOnClick(object sender, RoutedEventArgs e)
    {
        // This is checked again because IsEnabled can change between opening the menu and clicking
        // the item.
        if (!IsEnabled) return;
        if (element is TextBlock textBlock)
        {
            TryCopyText(textBlock);
        }
    }

    private static string GetCopyText(TextBlock textBlock)
    {
        // A MiddleTruncatingTextBlock gives its FullText property rather than its Text.
        if (textBlock is not MiddleTruncatingTextBlock mttb)
        {
            return textBlock.Text;
        }

        return mttb.FullText;
    }

    private static bool CanCopyText(IInputElement inputElement)
    {
        return inputElement is TextBlock textBlock
               && !string.IsNullOrEmpty(GetCopyText(textBlock));
    }

    private void TryCopyText(TextBlock textBlock)
    {
        var text = GetCopyText(textBlock);
        
        // Null or empty text leaves the clipboard unchanged.
        if (string.IsNullOrEmpty(text)) return;
        
        TrySetClipboardText(text);
    }

    private void TrySetClipboardText(string text)
    {
        // There are at most three attempts. If attempts 0 and 1 hit the in-use error, each sleeps
        // 100 ms and retries, and the third logs the failure. A busy clipboard therefore blocks
        // the calling thread for about 200 ms at most. A successful SetText reaches the final
        // break.
        for (var i = 0; i < 3; i++)
        {
            try
            {
                Clipboard.SetText(text);  
            }
            catch (COMException ex) when (ex.HResult == unchecked((int)0x800401d0))
            {
                // Clipboard is in use, wait and retry
                if (i < 2)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    logger.LogInformation("Failed to copy text to clipboard after {MaxRetries} attempts.", 3);
                }
                continue;
            }
            catch (Exception ex)
            {
                // Other exceptions are not expected, log and break
                logger.LogInformation("Error occurred while copying text: {Message}", ex.Message);
                break;
            }
            break;
        }
    }

    private void AssociatedObjectOnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DirectlyOver is the innermost element under the mouse, so a TextBlock nested inside the
        // associated element is the one recorded.
        element = e.MouseDevice.DirectlyOver;
        menuItem.IsEnabled = IsEnabled && CanCopyText(element);
        // Marking the preview event handled keeps handlers that don't ask for handled events from
        // seeing this right-button press.
        e.Handled = true;
    }
}
