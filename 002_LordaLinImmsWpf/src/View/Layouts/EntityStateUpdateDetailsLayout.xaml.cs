/*
 * Code-behind for an entity state update view that holds a model and an undo command as dependency
 * properties. It points an inner container's DataContext at itself, so the content there binds to
 * those properties.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class EntityStateUpdateDetailsLayout
{
    public static readonly DependencyProperty ModelProperty =
        DependencyProperty.Register(
            nameof(Model),
            typeof(EntityStateUpdateDetailsModel),
            typeof(EntityStateUpdateDetailsLayout),
            new PropertyMetadata());

    public static readonly DependencyProperty UndoCommandProperty =
        DependencyProperty.Register(
            nameof(UndoCommand),
            typeof(ICommand),
            typeof(EntityStateUpdateDetailsLayout),
            new PropertyMetadata());

    public EntityStateUpdateDetailsModel Model
    {
        get => (EntityStateUpdateDetailsModel)GetValue(ModelProperty);
        set => SetValue(ModelProperty, value);
    }

    public ICommand UndoCommand
    {
        get => (ICommand)GetValue(UndoCommandProperty);
        set => SetValue(UndoCommandProperty, value);
    }

    public EntityStateUpdateDetailsLayout()
    {
        InitializeComponent();

        // This must follow InitializeComponent, because EntryContainer exists only after the
        // markup loads. The control's own DataContext is left untouched.
        EntryContainer.DataContext = this;
    }
}
