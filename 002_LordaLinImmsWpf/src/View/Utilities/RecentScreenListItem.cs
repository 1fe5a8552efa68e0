/*
 * Turns a recent screen parameter into fixed display values for one list row: its name, a
 * one-based position label, and selection and last-entry flags, all set at construction.
 */
using CommunityToolkit.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Utilities
{
    public class RecentScreenListItem
    {
        public BaseScreenParameter Screen { get; }

        public string Name { get; }

        public string Position { get; }

        public bool IsSelected { get; }

        public bool IsLast { get; }

        public RecentScreenListItem(BaseScreenParameter screen, int position, bool isLast, bool isSelected)
        {
            Guard.IsNotNull(screen);

            Name = screen.Name;
            IsLast = isLast;
            // Positions are shown one-based, e.g. index 0 gives "1"; the last entry shows "..."
            // instead of a number, whatever its index.
            Position = isLast ? "..." : (position + 1).ToString();
            Screen = screen;
            IsSelected = isSelected;
        }
    }
}
