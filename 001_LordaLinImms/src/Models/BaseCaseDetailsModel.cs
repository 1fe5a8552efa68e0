using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public abstract class BaseCaseDetailsModel : BaseShouldReloadModel
{
    public string Description { get; set; }

    /// <summary>
    /// Service request field behavior map (hide / readonly) for the detail UI.
    /// </summary>
    public SRFieldBehaviorListModel FieldBehaviorModel { get; init; } = SRFieldBehaviorListModel.Default;
}
