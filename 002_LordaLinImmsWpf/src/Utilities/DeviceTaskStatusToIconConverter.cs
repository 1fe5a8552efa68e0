/*
 * Maps a TaskListModel's status to an application icon resource. A completed task gets one of two
 * icons, depending on whether it has a form. Any unmatched input or failure yields UnsetValue, so
 * the binding falls back to its FallbackValue or the property default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class DeviceTaskStatusToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not TaskListModel task)
            {
                // Non-task input, including null, returns UnsetValue instead of an icon.
                return DependencyProperty.UnsetValue;
            }

            try
            {
                // TryFindResource returns null rather than throwing when a key is missing, so a
                // missing icon resource binds null, not UnsetValue.
                return task.Status switch
                {
                    Client.TaskStatus.Open or Client.TaskStatus.InProgress => System.Windows.Application.Current.TryFindResource("IconPlay"),
                    Client.TaskStatus.Paused => System.Windows.Application.Current.TryFindResource("IconPause"),
                    Client.TaskStatus.Completed when task.HasForm => System.Windows.Application.Current.TryFindResource("IconTaskCheckmark"),
                    Client.TaskStatus.Completed when !task.HasForm => System.Windows.Application.Current.TryFindResource("IconCheck"),
                    Client.TaskStatus.UnableToPerform => System.Windows.Application.Current.TryFindResource("IconBlock"),
                    _ => DependencyProperty.UnsetValue,
                };
            }
            catch
            {
                // Any exception while reading the status or resolving a resource is swallowed and
                // treated like an unmatched status.
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
