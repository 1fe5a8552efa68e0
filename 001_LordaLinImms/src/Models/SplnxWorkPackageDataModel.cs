/*
 * Pairs a summary bar model with the work package rows it summarises; Models starts empty.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models;

public class SplnxWorkPackageDataModel {

  public EntityListSummaryBarModel SummaryBarModel {
    get;
    set;
  }

  public ICollection<SplnxWorkPackageListModel> Models {
    get;
    set;
  } = [];
}
