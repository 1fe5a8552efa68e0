/*
 * Holds a FormTaskDetailsModel and an open-form command as dependency properties, and points its
 * inner container's data context at the control itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for FormTaskDetailsLayout.xaml
/// </summary>
public partial class FormTaskDetailsLayout : UserControl
{
    public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(FormTaskDetailsModel), typeof(FormTaskDetailsLayout), new PropertyMetadata());
    public FormTaskDetailsModel Model
    {
        get => (FormTaskDetailsModel)GetValue(ModelProperty);
        set => SetValue(ModelProperty, value);
    }


    public static readonly DependencyProperty OpenFormCommandProperty = DependencyProperty.Register(nameof(OpenFormCommand), typeof(ICommand), typeof(FormTaskDetailsLayout), new PropertyMetadata());
    public ICommand OpenFormCommand
    {
        get => (ICommand)GetValue(OpenFormCommandProperty);
        set => SetValue(OpenFormCommandProperty, value);
    }

    public FormTaskDetailsLayout()
    {
        InitializeComponent();
        // Bindings inside EntryContainer now resolve against this control, while the control's own
        // DataContext stays inherited, so a parent can still bind Model from its view model. This
        // line must follow InitializeComponent, which creates EntryContainer.
        EntryContainer.DataContext = this;
    }
}
