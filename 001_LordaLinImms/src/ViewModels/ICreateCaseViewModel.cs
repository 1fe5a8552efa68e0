/*
 * Exposes a create-case command, whether its menu item shows, and an optional maintenance
 * category.
 */
using System.Reactive;
using LordaLin.Imms.Client;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface ICreateCaseViewModel
{
    bool ShouldDisplayCreateCaseMenuItem { get; }
    MaintenanceCategoryType? CategoryType { get; }
    ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }
}
