/*
 * Gives a TextBlock a wrapping tooltip that repeats its own text. When trimming is enabled, the
 * tooltip is suppressed unless the text is actually cut off. The tooltip reuses the Text binding
 * if one exists, and otherwise binds back to this control's Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.Controls;

public sealed class ControlledTooltipTextBlock : TextBlock
{
	protected override void OnInitialized(EventArgs e)
	{
		TextBlock contentTextBlock = new TextBlock
		{
			TextWrapping = TextWrapping.Wrap,
		};
		// Reusing the parent binding keeps the tooltip bound to the same source as Text, so it
		// updates even before this control's own value changes.
		contentTextBlock.SetBinding(
			TextBlock.TextProperty,
			GetBindingExpression(TextBlock.TextProperty)?.ParentBinding
				?? new System.Windows.Data.Binding("Text") { Source = this }
		);

		StackPanel container = new StackPanel();
		container.Children.Add(contentTextBlock);
		ToolTip = container;

		base.OnInitialized(e);
	}

	protected override void OnToolTipOpening(ToolTipEventArgs e)
	{
		if (TextTrimming != TextTrimming.None)
		{
			// Setting Handled cancels the tooltip. With TextTrimming.None this branch is skipped
			// and the tooltip always opens.
			e.Handled = !IsTextTrimmed();
		}
	}

	private bool IsTextTrimmed()
	{
		// Measuring with unlimited space makes DesiredSize the untrimmed text size, so a desired
		// size larger than the actual size means the text was cut.
		Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
		return ActualWidth < DesiredSize.Width || ActualHeight < DesiredSize.Height;
	}
}
