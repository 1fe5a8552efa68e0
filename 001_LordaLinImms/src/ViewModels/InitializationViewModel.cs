/*
 * An empty, sealed view model that adds no state or behaviour to ViewModel.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed class InitializationViewModel : ViewModel { }
