/*
 * Abstract reactive model of one set, with its item models held in a DynamicData source list;
 * subclasses supply TypeMarker.
 */
using System;
using System.Collections.Generic;

using DynamicData;

using LordaLin.Imms.Utilities;

using ReactiveUI;

namespace LordaLin.Imms.Models;

public abstract class SetListModelBase : ReactiveObject, IModelWithTypeMarker {

  private readonly SourceList<SetListItemModelBase> itemModels = new();

  public long Id {
    get;
    set;
  }

  public virtual string Name {
    get;
    set;
  }

  public bool IsSelected {
    get;
    set;
  }

  public int ImagePlaceholderResId {
    get;
    set;
  }

  /// <summary>
  /// Exposed as IObservableList so consumers observe the items while changes go through
  /// SetItemModels.
  /// </summary>
  public IObservableList<SetListItemModelBase> SetListItemModels => this.itemModels;

  public void SetItemModels(IEnumerable<SetListItemModelBase> items) {
    // A null sequence throws; an empty one is passed on.
    if(items == null)
      throw new ArgumentNullException(nameof(items));

    this.itemModels.Set(items);
  }

  public abstract IModelWithTypeMarker.Type TypeMarker {
    get;
  }
}
