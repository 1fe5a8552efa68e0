/*
 * Wraps a Device entity as a selectable list and export row. The constructor copies its id, names,
 * type and state once, so later changes to the entity do not show in those fields. The remaining
 * text and status fields are set by the code that builds the row. SelectCommand runs whatever
 * callback was assigned to OnSelected.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.PdfGenerator;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Reactive.Linq;

namespace LordaLin.Imms.Models
{
    public sealed partial class DeviceListModel : BaseExportItem, IEntityListModel
    {
        public Device Device { get; }
        public long Id { get; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string ResolveName { get; }
        public DeviceType Type { get; }
        public DeviceState State { get; }
        public string Details { get; set; } = default!;
        public string RootName { get; set; } = default!;
        public int StatusColor { get; set; } = default!;
        public bool HasOpenCases { get; set; }
        public string TopSystemName { get; set; }

        [Reactive] private bool isSelected;
        /// <summary>
        /// Starts as null despite the non-nullable type; Selected calls it with ?. so a selection
        /// before a callback is assigned does nothing.
        /// </summary>
        [Reactive] private Action onSelected = default!;

        public ReactiveCommand<Unit, Unit> SelectCommand { get; }
        /// <summary>
        /// Computed on every read from StatusColor, so it follows any later assignment to
        /// StatusColor.
        /// </summary>
        public int ArgbColor => StatusColor.ToArgbColor();

        public DeviceListModel(Device device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            Id = device.Id;

            Name = device.Name;
            DisplayName = device.DisplayName;
            ResolveName = device.ResolveName;

            Type = device.Type;
            State = device.State;

            SelectCommand = ReactiveCommand.Create(Selected);
        }

        private void Selected()
        {
            OnSelected?.Invoke();
        }
    }
}
