/*
 * Works out how a form treats each SRField by merging the category's default behaviors, the
 * current state's and the target state's with whether the field already holds a value. The
 * constructor copies its inputs and fills MergedBehaviors for every SRField. UpdateFieldExists
 * later changes one field's existence and recomputes only that entry. The visibility and required
 * queries read the merged results through the base class and return caller-given fallbacks while
 * Enabled is false.
 */
using System;
using System.Collections.Generic;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class SRFieldBehaviorFormModel : SRFieldBehaviorModel {
  /// <summary>
  /// Built by the private constructor, so its maps stay null and existingFields stays empty;
  /// HasConfiguredBehavior uses null-conditional access to cope with that.
  /// </summary>
  public static readonly SRFieldBehaviorFormModel Default = new();
  private readonly Dictionary<SRField, FieldBehavior> defaultBehaviors;
  private readonly Dictionary<SRField, FieldBehavior> currentBehaviors;
  private readonly Dictionary<SRField, FieldBehavior> targetBehaviors;

  private readonly HashSet<SRField> existingFields = [];

  private readonly Lock locker = new();

  private SRFieldBehaviorFormModel() { }

  /// <summary>
  /// fieldBehaviors are the current state's, externalFieldBehaviors the target state's (null when
  /// there is none); nonEmptyFields are the fields that already hold a value. Each field is merged
  /// as SRFieldBehaviorListModel does, with the target and existence taken into account.
  /// </summary>
  public SRFieldBehaviorFormModel(SRCategory category, IDictionary<SRField, FieldBehavior> fieldBehaviors,
                                  IDictionary<SRField, FieldBehavior> externalFieldBehaviors, ISet<SRField> nonEmptyFields,
                                  bool isReadOnlyContext)
    : base(category, fieldBehaviors, isReadOnlyContext) {
    // Returning here leaves all three maps null, so no merged entries are built below.
    if(!this.Enabled) {
      return;
    }

    this.defaultBehaviors = category.DefaultFieldBehaviorsMap();
    // Copied so later edits to the caller's dictionaries do not change this model; a null map
    // stays null and reaches the merge as a null behavior rather than Optional.
    this.currentBehaviors = fieldBehaviors is null ? null : new Dictionary<SRField, FieldBehavior>(fieldBehaviors);
    this.targetBehaviors = externalFieldBehaviors is null ? null : new Dictionary<SRField, FieldBehavior>(externalFieldBehaviors);
    // A null set counts as no field having a value.
    this.existingFields.UnionWith(nonEmptyFields ?? new HashSet<SRField>());

    // Assigns through the indexer, which replaces any entry already in MergedBehaviors for that
    // field.
    foreach(SRField srField in Enum.GetValues<SRField>()) {
      this.MergedBehaviors[srField] = this.GetMergedBehavior(srField);
    }
  }

  public bool IsVisibleFormBehavior(SRField field, bool isVisibleDisabled = true) {
    if(!this.Enabled) {
      return isVisibleDisabled;
    }

    // Reduces to not hidden and either not read-only or already filled: a read-only empty field is
    // left off the form, while a read-only field with a value is shown.
    return !this.IsHidden(field) && (!this.IsReadOnly(field) || this.IsReadOnly(field) && this.existingFields.Contains(field));
  }

  public bool HasConfiguredBehavior(SRField field) => this.defaultBehaviors?.ContainsKey(field) == true ||
                                                      this.currentBehaviors?.ContainsKey(field) == true ||
                                                      this.targetBehaviors?.ContainsKey(field) == true;

  /// <summary>
  /// Does not check Enabled, unlike the visibility and required queries.
  /// </summary>
  public bool ShouldRemainUnchanged(SRField field) => this.IsHidden(field) || this.IsReadOnly(field);

  public bool IsCurrentlyRequiredForFormValidation(SRField field, bool isRequiredDisabled = true) {
    if(!this.Enabled) {
      return isRequiredDisabled;
    }

    return this.IsRequired(field);
  }

  public void UpdateFieldExists(SRField field, bool exists) {
    if(!this.Enabled) {
      return;
    }

    using Lock.Scope scope = this.locker.EnterScope();

    // The lock keeps concurrent callers from changing existingFields and the merged entry at the
    // same time; any exception is handed to OnIgnoredException and swallowed.
    try {
      if(exists) {
        this.existingFields.Add(field);
      } else {
        this.existingFields.Remove(field);
      }

      // Only fields that already have a merged entry are recomputed; no new entry is added.
      if(this.MergedBehaviors.ContainsKey(field)) {
        this.MergedBehaviors[field] = this.GetMergedBehavior(field);
      }
    } catch(Exception ex) {
      Diagnostics.ExceptionHandler.OnIgnoredException(ex);
    }

    return;
  }

  /// <summary>
  /// A field missing from a present map merges as Optional, while a null current or target map
  /// passes null instead.
  /// </summary>
  private FieldBehavior GetMergedBehavior(SRField field) => GetMergedBehavior(this.defaultBehaviors.GetOrDefault(field, FieldBehavior.Optional),
                                                                              this.currentBehaviors?.GetOrDefault(field, FieldBehavior.Optional),
                                                                              this.targetBehaviors?.GetOrDefault(field,
                                                                                  FieldBehavior.Optional),
                                                                              this.existingFields.Contains(field));
}
