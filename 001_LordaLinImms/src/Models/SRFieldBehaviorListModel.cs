/*
 * Builds list-view field behaviors for a category by merging its default behavior map with the
 * current state's, field by field, without the target state or field existence that the form model
 * also weighs.
 */
using System;
using System.Collections.Generic;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class SRFieldBehaviorListModel : SRFieldBehaviorModel {
  public static readonly SRFieldBehaviorListModel Default = new();
  private SRFieldBehaviorListModel() { }

  public SRFieldBehaviorListModel(SRCategory category, IDictionary<SRField, FieldBehavior> currentStateBehaviors,
                                  bool enableCategoryStateBehaviorsForNonProblemCategories = false)
    : base(category, currentStateBehaviors, enableCategoryStateBehaviorsForNonProblemCategories) {
    // When Enabled is false, no merged entries are added here.
    if(!this.Enabled) {
      return;
    }

    Dictionary<SRField, FieldBehavior> defaultFieldBehaviorsMap = category.DefaultFieldBehaviorsMap();

    foreach(SRField srField in Enum.GetValues<SRField>()) {
      // TryAdd keeps any entry already present for the field; a field absent from either map
      // merges as Optional.
      this.MergedBehaviors.TryAdd(srField, GetMergedBehavior(defaultFieldBehaviorsMap.GetOrDefault(srField, FieldBehavior.Optional),
                                                             currentStateBehaviors.GetOrDefault(srField,
                                                                 FieldBehavior.Optional)));
    }
  }
}
