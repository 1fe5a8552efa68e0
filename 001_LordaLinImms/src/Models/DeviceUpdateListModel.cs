/*
 * Device update list model that adds no members to its base class.
 */
namespace LordaLin.Imms.Models;

public class DeviceUpdateListModel : BaseUpdateListModel
{
}
