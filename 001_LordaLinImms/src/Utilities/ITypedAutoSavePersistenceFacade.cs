/*
 * Declares internal loading and existence checks for auto-save data, keyed by restorable id and
 * auto-save Type; Load returns a string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities
{
    internal interface ITypedAutoSavePersistenceFacade
    {
        Task<string> Load(string restorableId, Type autoSaveType, CancellationToken ct);
        bool Exists(string restorableId, Type autoSaveType);
    }
}
