/*
 * Holds one custom field attribute's configuration and builds new CustomFieldValue instances from
 * it. Each factory gives the value a fresh Guid Uuid and needs Attribute to be non-null.
 * ToDefaultCustomFieldValue sets both OldValue and Value from DefaultValue. It attaches file
 * metadata for file attributes. It converts non-blank strings by the attribute datatype. Other
 * defaults are copied unchanged.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CustomFieldTypeAttributeModel
{
	public long Id { get; set; }
	public EavAttribute? Attribute { get; set; }
	public bool CanView { get; set; } = true;
	public bool CanUpdate { get; set; } = true;
	public int? InstanceCountMax { get; set; }
	public string? FieldPath { get; set; }
	public object? DefaultValue { get; set; }
	public FieldBehavior DefaultBehavior { get; set; }
	public int Order { get; set; }
	public ICollection<CustomFieldChoiceConditionModel>? ChoiceConditions { get; set; }
	public string? ObjectName { get; set; }
	public ICollection<Contract>? Contracts { get; set; }
	public bool IsVisibleForEmptyContracts { get; set; }
	public WorkFormSection? Section { get; set; }
	public long? EavAssociationSyncId { get; set; }
	public long? IssueTypeConditionId { get; set; }

	public CustomFieldValue ToDefaultCustomFieldValue()
	{
		var value = new CustomFieldValue {
			Attribute = Attribute!,
			Uuid = Guid.NewGuid().ToString(),
			IsDefault = true
		};

		// File defaults also carry the association sync id; no OldValue or Value is set on this
		// path.
		if (Attribute!.IsFile && DefaultValue is FileMetaData meta) {
			value.EavAssociationSyncId = EavAssociationSyncId;
			value.FileData = meta;
		}

		else if (DefaultValue is string { } defaultString &&
		         !string.IsNullOrWhiteSpace(defaultString))
		{
			// For example "42" on a Long attribute gives 42L, and Boolean is stored as a long too.
			// A non-numeric string makes Convert throw here, and nothing catches it.
			switch (Attribute.Datatype) {
				case EavDatatype.Boolean:
				case EavDatatype.Long:
					value.OldValue = Convert.ToInt64(defaultString);
					value.Value = Convert.ToInt64(defaultString);
					break;
				case EavDatatype.Double:
				case EavDatatype.Counter:
					value.OldValue = Convert.ToDouble(defaultString);
					value.Value = Convert.ToDouble(defaultString);
					break;
				case EavDatatype.Datetime:
				case EavDatatype.Date:
					// A string that is not a date falls back to Unix milliseconds, so "0" becomes
					// 1970-01-01 UTC shown in local time. If both parses fail, OldValue and Value
					// stay unset.
					try {
						value.OldValue = Convert.ToDateTime(defaultString);
						value.Value = Convert.ToDateTime(defaultString);
					}
					catch (FormatException) {
						if (long.TryParse(defaultString, out var unixTimeStamp)) {
							value.OldValue = DateTimeOffset.FromUnixTimeMilliseconds(unixTimeStamp)
								.LocalDateTime;
							value.Value = DateTimeOffset.FromUnixTimeMilliseconds(unixTimeStamp).LocalDateTime;
						}
					}

					break;
				default:
					value.OldValue = DefaultValue;
					value.Value = DefaultValue;
					break;
			}
		}
		else {
			// Non-string, null or whitespace-only defaults are copied as they are.
			value.OldValue = DefaultValue;
			value.Value = DefaultValue;
		}

		return value;
	}

	public CustomFieldValue ToEmptyCustomFieldValue()
	{
		return new CustomFieldValue {
			Attribute = Attribute!,
			Uuid = Guid.NewGuid().ToString()
		};
	}

	/// <summary>
	/// An empty value marked to show that the edited items hold differing values for this
	/// attribute.
	/// </summary>
	public CustomFieldValue ToEmptyCustomFieldValueWithBulkDifferentValues()
	{
		return new CustomFieldValue {
			Attribute = Attribute!,
			BulkHasDifferentValues = true,
			Uuid = Guid.NewGuid().ToString()
		};
	}
}
