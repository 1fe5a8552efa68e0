/*
 * Base item of a set list: an identifier, a name and its grouping set's id.
 */
using ReactiveUI;

namespace LordaLin.Imms.Models;

public class SetListItemModelBase : ReactiveObject {
  public long Id {
    get;
    set;
  }

  public string Name {
    get;
    set;
  }

  public long GroupingSetId { get; set; }
}
