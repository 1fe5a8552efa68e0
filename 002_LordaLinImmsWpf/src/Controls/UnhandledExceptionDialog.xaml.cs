/*
 * Modal dialog that shows an exception's full ToString text, including the stack trace. Clicking
 * OK sets DialogResult to true, which closes a dialog opened with ShowDialog.
 */
using System;
using System.Windows;

namespace LordaLin.Imms.Wpf.Controls;

public partial class UnhandledExceptionDialog : Window
{
	public UnhandledExceptionDialog(Exception e)
	{
		InitializeComponent();

		MessageBox.Text = e.ToString();
		OkButton.Click += (sender, args) => DialogResult = true;
	}
}
