/*
 * Pairs a task list model with the orientation its row should use; both are fixed at construction
 * and a null model is rejected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Utilities
{
    public sealed class TaskListItem : ReactiveObject
    {
        public EntityTaskListModel.Model Model { get; }

        public Orientation Orientation { get; }

        public TaskListItem(EntityTaskListModel.Model model, bool isHorizontal = false)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));

            // Without the optional argument the row is Vertical.
            Orientation = isHorizontal ? Orientation.Horizontal : Orientation.Vertical;
        }
    }
}
