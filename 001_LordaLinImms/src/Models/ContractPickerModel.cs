/*
 * Adapts a Contract entity into a selectable picker row with name, customer and last-sync text.
 */
using System;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models
{
    public sealed class ContractPickerModel : DataObject
    {
        public ContractPickerModel(Contract contract)
        {
            // Construction fails with InvalidOperationException when the contract has no sync id.
            SyncId = contract.SyncId ?? throw new InvalidOperationException(nameof(Contract.SyncId));
            Name = contract.Name;
            // Falls back to the not-applicable resource text when the contract has no customer.
            OrganizationName = contract.Customer?.Name ?? AppResources.NSlashA;
        }

        public long SyncId { get; }

        public string Name { get; }

        public string OrganizationName { get; set; }

        public DateTime LastSynchronizedDate { get; set; }

        public bool Selected
        {
            get { return selected; }
            set { SetProperty(ref selected, value, nameof(Selected)); }
        }
        private bool selected;

        public string LastSynchronizedText
        {
            // Formats as two-digit month/day/year and 24-hour time, prefixed by the localized
            // label.
            get { return AppResources.LastSynchronizationColon + " " + LastSynchronizedDate.ToString("MM/dd/yy HH:mm"); }
        }
    }
}
