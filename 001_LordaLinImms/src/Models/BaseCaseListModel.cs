/*
 * Builds the list-row view of a case from either an SR entity or a CaseModel. It copies the
 * priority colour, category, LOTO flags and icon kind, and condenses the devices into one summary
 * string. DevicesString returns that summary only when the field behavior marks the device field
 * visible, so hidden SR fields also stay hidden in lists.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public abstract class BaseCaseListModel : AbstractCaseListModel
{
    private readonly string devicesString;

    public int PriorityArgbColor { get; }

    public MaintenanceCategoryType? CategoryType { get; }

    public bool IsLotoCase { get; }

    public bool IsLotoLocked { get; }

    public CaseCategoryIconKind CategoryIconKind { get; }

    /// <summary>
    /// Service request field behavior map. Hidden SR field names are respected so list hides match the corresponding <see cref="CSCaseModel"/>.
    /// </summary>
    public SRFieldBehaviorModel FieldBehaviorModel { get; init; } = SRFieldBehaviorListModel.Default;

    protected BaseCaseListModel()
    {
    }

    protected BaseCaseListModel(SR @case, bool isOpen, InstanceSetting instanceSetting = null) : base(@case)
    {
        PriorityArgbColor = @case.PriorityColor.ToArgbColor();
        CategoryType = @case.Category?.Type;
        // Icon state is derived from the category, the instance setting and the isOpen flag, and
        // its three values are copied as they are.
        var iconState = CaseCategoryIconStateFactory.FromOpenState(@case.Category, instanceSetting, isOpen);
        IsLotoCase = iconState.IsLotoCase;
        IsLotoLocked = iconState.IsLotoLocked;
        CategoryIconKind = iconState.CategoryIconKind;
        devicesString = default;

        // A null device list is treated as empty, and a device counts only if neither the device
        // issue link nor the device itself is disabled.
        var devices = (@case.Devices ?? [])
            .Where(deviceIssue => deviceIssue is { Disabled: false, Device: { Disabled: false } })
            .Select(deviceIssue => deviceIssue.Device)
            .ToArray();

        if (devices.Length > 0)
        {
            devicesString = devices.First().Name;
        }

        // For example, three enabled devices A, B and C give "A + (2)", one device gives just "A",
        // and none leaves the string null.
        if (devices.Length > 1)
        {
            devicesString += $" + ({devices.Length - 1})";
        }
    }

    protected BaseCaseListModel(CaseModel model) : base(model)
    {
        PriorityArgbColor = model.PriorityArgbColor;
        CategoryType = model.CategoryType;
        IsLotoCase = model.IsLotoCase;
        IsLotoLocked = model.IsLotoLocked;
        CategoryIconKind = model.CategoryIconKind;
        devicesString = default;
        if (model.Devices.Count > 0)
        {
            devicesString = model.Devices.First();
        }

        if (model.Devices.Count > 1)
        {
            devicesString += $" + ({model.Devices.Count - 1})";
        }
    }

    public string DevicesString
    {
        get
        {
            if (!SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Device))
            {
                return null;
            }

            return devicesString;
        }
    }
}
