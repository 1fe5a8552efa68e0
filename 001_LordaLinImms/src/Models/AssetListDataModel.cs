/*
 * Groups a summary bar model with a collection of asset list rows, both settable.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models
{
    public class AssetListDataModel
    {
        #region Properties

        public EntityListSummaryBarModel SummaryBarModel { get; set; }

        public ICollection<AssetListModel> Models { get; set; }

        #endregion
    }
}
