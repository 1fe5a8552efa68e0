/*
 * Auto-save contract in which Save yields an IAutoSave snapshot and Restore applies one back.
 */
using System;

namespace LordaLin.Imms.Models
{
    public interface IRestorable : IAutoSave
    {
        Type AutoSaveType { get; }
        IAutoSave Save();
        void Restore(IAutoSave autoSave);
    }
}
