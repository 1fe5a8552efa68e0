using CsvHelper.Configuration.Attributes;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

#region EI core dynamic form

/// <summary>
/// Defines the condition of a <see cref="WorkFormSection"/>.
/// </summary>
public class WorkFormSectionCondition : EntityWithId, IEntityTypeConfiguration<WorkFormSectionCondition>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of <see cref="Attribute"/>.
	/// </summary>
	public long? AttributeId { get; set; }

	/// <summary>
	/// Every setter goes through SetProperty so that the base class can track or announce the
	/// change. Assigning the field directly would bypass that.
	/// </summary>
	WorkFormAttribute attribute;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormAttribute"/>
	/// </summary>
	public WorkFormAttribute Attribute
	{
		get => attribute;
		set
		{
			SetProperty(ref attribute, value);
		}
	}

	ICollection<WorkFormSectionConditionChoice> choices;

	/// <summary>
	/// Gets or sets the <see cref="WorkFormSectionConditionChoice"/>.
	/// </summary>
	[InverseProperty(nameof(WorkFormSectionConditionChoice.Condition))]
	public ICollection<WorkFormSectionConditionChoice> Choices
	{
		get => choices;
		set
		{
			SetProperty(ref choices, value);
		}
	}

	/// <summary>
	/// Gets or sets the id of <see cref="Section"/>.
	/// </summary>
	public long? SectionId { get; set; }

	WorkFormSection section;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormSection"/> depends to.
	/// </summary>
	public WorkFormSection Section
	{
		get => section;
		set
		{
			SetProperty(ref section, value);
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Calls the shared base configuration first, then adds the relationships and indexes.
	/// </summary>
	public void Configure(EntityTypeBuilder<WorkFormSectionCondition> entity)
	{
		Configure<WorkFormSectionCondition>(entity);

		// WithMany has no argument, so the attribute has no navigation back to its conditions.
		// Deleting the attribute deletes the conditions built on it.
		entity.HasOne(p => p.Attribute)
			.WithMany()
			.HasForeignKey(p => p.AttributeId)
			.OnDelete(DeleteBehavior.Cascade);

		// Sections are configured with a single Condition, not a collection. Deleting the section
		// removes its condition, and a condition may still exist without a section.
		entity.HasOne(p => p.Section)
			.WithOne(p => p.Condition)
			.HasForeignKey<WorkFormSectionCondition>(p => p.SectionId)
			.IsRequired(false)
			.OnDelete(DeleteBehavior.Cascade);

		// The unique index on SectionId makes this a one-to-one link: a section has at most one
		// condition. Several rows with a null SectionId are allowed or rejected depending on how
		// the database treats nulls in unique indexes.
		entity.HasIndex(p => p.SectionId)
			.IsUnique(true);
	}

	#endregion

}


/// <summary>
/// Defines a choice of a <see cref="WorkFormSectionCondition"/> choice
/// </summary>
public class WorkFormSectionConditionChoice : EntityWithId, IEntityTypeConfiguration<WorkFormSectionConditionChoice>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of <see cref="Choice"/>.
	/// </summary>
	public long? ChoiceId { get; set; }

	AttributeChoice choice;
	/// <summary>
	/// Gets or sets the <see cref="AttributeChoice"/>.
	/// </summary>
	public AttributeChoice Choice
	{
		get => choice;
		set
		{
			SetProperty(ref choice, value);
		}
	}

	/// <summary>
	/// Gets or sets the id of <see cref="Condition"/>.
	/// </summary>
	public long? ConditionId { get; set; }

	WorkFormSectionCondition condition;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormSectionCondition"/> depends to.
	/// </summary>
	public WorkFormSectionCondition Condition
	{
		get => condition;
		set
		{
			SetProperty(ref condition, value);
		}
	}
	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkFormSectionConditionChoice> entity)
	{
		Configure<WorkFormSectionConditionChoice>(entity);

		// Deleting an attribute choice removes every condition choice that refers to it, which can
		// leave a condition with an empty Choices list.
		entity.HasOne(p => p.Choice)
			.WithMany()
			.HasForeignKey(p => p.ChoiceId)
			.OnDelete(DeleteBehavior.Cascade);

		// Choices is filled through this foreign key. The InverseProperty on Choices points to the
		// same navigation, so both describe one relationship.
		entity.HasOne(p => p.Condition)
			.WithMany(p => p.Choices)
			.HasForeignKey(p => p.ConditionId)
			.OnDelete(DeleteBehavior.Cascade);
	}

	#endregion

}


/// <summary>
/// Defines device type of a <see cref="WorkFormSection"/>.
/// </summary>
public class WorkFormSectionDeviceType : EntityWithId, IEntityTypeConfiguration<WorkFormSectionDeviceType>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of <see cref="DeviceType"/>.
	/// </summary>
	public long? DeviceTypeId { get; set; }

	DeviceType deviceType;
	/// <summary>
	/// Gets or sets the <see cref="DeviceType"/>.
	/// </summary>
	public DeviceType DeviceType
	{
		get => deviceType;
		set
		{
			SetProperty(ref deviceType, value);
		}
	}

	/// <summary>
	/// Gets or sets the id of <see cref="Section"/>.
	/// </summary>
	public long? SectionId { get; set; }

	WorkFormSection section;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormSection"/> depends to.
	/// </summary>
	public WorkFormSection Section
	{
		get => section;
		set
		{
			SetProperty(ref section, value);
		}
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkFormSectionDeviceType> entity)
	{
		Configure<WorkFormSectionDeviceType>(entity);

		// Deleting a device type removes its rows from every section, so those sections lose that
		// device type rule.
		entity.HasOne(p => p.DeviceType)
			.WithMany()
			.HasForeignKey(p => p.DeviceTypeId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.Section)
			.WithMany(p => p.DeviceTypes)
			.HasForeignKey(p => p.SectionId)
			.OnDelete(DeleteBehavior.Cascade);

		// The same device type can be attached to a section only once. A duplicate SectionId and
		// DeviceTypeId pair is rejected on save.
		entity.HasIndex(p => new { p.SectionId, p.DeviceTypeId })
			.IsUnique(true);
	}

	#endregion

}

/// <summary>
/// Represents a choice value for a native question on a work form.
/// </summary>
/// <seealso cref="LordaLin.Imms.Data.EntityWithId" />
/// <seealso cref="EavChoiceValue" />
/// <seealso cref="AttributeChoice"/>
/// <seealso cref="Entity"/>
public class WorkFormValueChoice : EavChoiceValue, IEntityTypeConfiguration<WorkFormValueChoice>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of the <see cref="FormData"/>.
	/// </summary>
	public long? FormDataId { get; set; }

	WorkFormNativeData formData;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormNativeData"/> depends to.
	/// </summary>
	public WorkFormNativeData FormData
	{
		get => formData;
		set
		{
			SetProperty(ref formData, value);
		}
	}

	#endregion

	#region Methods 

	public void Configure(EntityTypeBuilder<WorkFormValueChoice> entity)
	{
		Configure<WorkFormValueChoice>(entity);

		// Each value kind adds its own collection to WorkFormNativeData, and deleting the form
		// data cascades to all stored answers.
		entity.HasOne(p => p.FormData)
			.WithMany(p => p.ChoiceValues)
			.HasForeignKey(p => p.FormDataId)
			.OnDelete(DeleteBehavior.Cascade);

		// Uuid must be unique within each value table. Rows with the same Uuid in different value
		// tables do not conflict.
		entity.HasIndex(p => p.Uuid)
			.IsUnique(true);

		// This index serves lookups by attribute and chosen value. It is not unique, so one
		// attribute may hold the same choice more than once.
		entity.HasIndex(p => new { p.AttributeId, p.ValueId });
	}

	#endregion

}

/// <summary>
/// Represents a datetime value for a native question on a work form.
/// </summary>
/// <seealso cref="LordaLin.Imms.Data.EntityWithId" />
/// <seealso cref="EavDatetime"/>
/// <seealso cref="Entity"/>
public class WorkFormValueDatetime : EavDatetime, IEntityTypeConfiguration<WorkFormValueDatetime>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of the <see cref="FormData"/>.
	/// </summary>
	public long? FormDataId { get; set; }

	WorkFormNativeData formData;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormNativeData"/> depends to.
	/// </summary>
	public WorkFormNativeData FormData
	{
		get => formData;
		set
		{
			SetProperty(ref formData, value);
		}
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkFormValueDatetime> entity)
	{
		Configure<WorkFormValueDatetime>(entity);

		entity.HasOne(p => p.FormData)
			.WithMany(p => p.DatetimeValues)
			.HasForeignKey(p => p.FormDataId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasIndex(p => p.Uuid)
			.IsUnique(true);

		// This index is not unique and supports lookups or range queries by attribute and datetime
		// value.
		entity.HasIndex(p => new { p.AttributeId, p.Value });
	}

	#endregion

}

/// <summary>
/// Represents a double value for a native question on a work form.
/// </summary>
/// <seealso cref="LordaLin.Imms.Data.EntityWithId" />
/// <seealso cref="EavDouble"/>
/// <seealso cref="Entity"/>
public class WorkFormValueDouble : EavDouble, IEntityTypeConfiguration<WorkFormValueDouble>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of the <see cref="FormData"/>.
	/// </summary>
	public long? FormDataId { get; set; }

	WorkFormNativeData formData;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormNativeData"/> depends to.
	/// </summary>
	public WorkFormNativeData FormData
	{
		get => formData;
		set
		{
			SetProperty(ref formData, value);
		}
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkFormValueDouble> entity)
	{
		Configure<WorkFormValueDouble>(entity);

		entity.HasOne(p => p.FormData)
			.WithMany(p => p.DoubleValues)
			.HasForeignKey(p => p.FormDataId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasIndex(p => p.Uuid)
			.IsUnique(true);

		// This index is not unique and supports lookups by attribute and numeric value.
		entity.HasIndex(p => new { p.AttributeId, p.Value });
	}

	#endregion
}

/// <summary>
/// Represents a file value for a native question on a work form.
/// </summary>
/// <seealso cref="LordaLin.Imms.Data.EntityWithId" />
/// <seealso cref="EavFile"/>
/// <seealso cref="Entity"/>
public class WorkFormValueFile : EavFile, IEntityTypeConfiguration<WorkFormValueFile>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of the <see cref="FormData"/>.
	/// </summary>
	public long? FormDataId { get; set; }

	WorkFormNativeData formData;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormNativeData"/> depends to.
	/// </summary>
	public WorkFormNativeData FormData
	{
		get => formData;
		set
		{
			SetProperty(ref formData, value);
		}
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkFormValueFile> entity)
	{
		Configure<WorkFormValueFile>(entity);

		// File values get no Uuid or value index, unlike the other value kinds.
		entity.HasOne(p => p.FormData)
			.WithMany(p => p.FileValues)
			.HasForeignKey(p => p.FormDataId)
			.OnDelete(DeleteBehavior.Cascade);
	}


	#endregion
}

/// <summary>
/// Represents a long value for a native question on a work form.
/// </summary>
/// <seealso cref="LordaLin.Imms.Data.EntityWithId" />
/// <seealso cref="EavLong"/>
/// <seealso cref="Entity"/>
public class WorkFormValueLong : EavLong, IEntityTypeConfiguration<WorkFormValueLong>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of the <see cref="FormData"/>.
	/// </summary>
	public long? FormDataId { get; set; }

	WorkFormNativeData formData;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormNativeData"/> depends to.
	/// </summary>
	public WorkFormNativeData FormData
	{
		get => formData;
		set
		{
			SetProperty(ref formData, value);
		}
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkFormValueLong> entity)
	{
		Configure<WorkFormValueLong>(entity);

		entity.HasOne(p => p.FormData)
			.WithMany(p => p.LongValues)
			.HasForeignKey(p => p.FormDataId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasIndex(p => p.Uuid)
			.IsUnique(true);

		// This index is not unique and supports lookups by attribute and long value.
		entity.HasIndex(p => new { p.AttributeId, p.Value });
	}

	#endregion

}

/// <summary>
/// Represents a string value for a native question on a work form.
/// </summary>
/// <seealso cref="LordaLin.Imms.Data.EntityWithId" />
/// <seealso cref="EavString"/>
/// <seealso cref="Entity"/>
public class WorkFormValueString : EavString, IEntityTypeConfiguration<WorkFormValueString>
{

	#region Properties

	/// <summary>
	/// Gets or sets the id of the <see cref="FormData"/>.
	/// </summary>
	public long? FormDataId { get; set; }

	WorkFormNativeData formData;
	/// <summary>
	/// Gets or sets the <see cref="WorkFormNativeData"/> depends to.
	/// </summary>
	public WorkFormNativeData FormData
	{
		get => formData;
		set
		{
			SetProperty(ref formData, value);
		}
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkFormValueString> entity)
	{
		Configure<WorkFormValueString>(entity);

		entity.HasOne(p => p.FormData)
			.WithMany(p => p.StringValues)
			.HasForeignKey(p => p.FormDataId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasIndex(p => p.Uuid)
			.IsUnique(true);

		// String values are indexed by attribute only, so a search on the text itself is not
		// covered by this index.
		entity.HasIndex(p => p.AttributeId);
	}

	#endregion

}
#endregion

#region Work Progress Report

/// <summary>
/// Represents a work progress report.
/// </summary>
/// <seealso cref="EntityWithId" />
public class WorkProgressReport : EntityWithId, IEntityTypeConfiguration<WorkProgressReport>
{

	#region Properties

	/// <summary>
	/// The fields have no initializer, so numeric values start at 0, as the comments say, and must
	/// be set by the caller.
	/// </summary>
	double actualHours;
	/// <summary>
	/// Gets or sets the actualHours. The default is 0
	/// </summary>
	public double ActualHours
	{
		get => actualHours;
		set
		{
			SetProperty(ref actualHours, value);
		}
	}

	long allTasks;
	/// <summary>
	/// Gets or sets the all tasks. The default is 0
	/// </summary>
	public long AllTasks
	{
		get => allTasks;
		set
		{
			SetProperty(ref allTasks, value);
		}
	}

	/// <summary>
	/// This is stored on its own and is not derived from CompletedTasks and AllTasks here. Nothing
	/// in this class keeps the three values consistent.
	/// </summary>
	long completedPercent;
	/// <summary>
	/// Gets or sets the completed percent. The default is 0
	/// </summary>
	public long CompletedPercent
	{
		get => completedPercent;
		set
		{
			SetProperty(ref completedPercent, value);
		}
	}

	long completedTasks;
	/// <summary>
	/// Gets or sets the completed tasks. The default is 0
	/// </summary>
	public long CompletedTasks
	{
		get => completedTasks;
		set
		{
			SetProperty(ref completedTasks, value);
		}
	}

	/// <summary>
	/// Gets or sets the created date time in UTC.
	/// </summary>
	DateTime? created = null;
	/// <summary>
	/// Created and Updated are not set by this class. Callers assign them, and both stay null until
	/// then.
	/// </summary>
	public DateTime? Created
	{
		get => created;
		set
		{
			SetProperty(ref created, value);
		}
	}

	/// <summary>
	/// Gets or sets the id of <see cref="CreatedBy"/>.
	/// </summary>
	public long? CreatedById { get; set; }

	User createdBy;
	/// <summary>
	/// Gets or sets the user who has applied the changes.
	/// <seealso cref="CreatedById"/>
	/// </summary>
	public User CreatedBy
	{
		get => createdBy;
		set
		{
			SetProperty(ref createdBy, value);
		}
	}

	/// <summary>
	/// Gets or sets the id of <see cref="Device"/>.
	/// </summary>
	public long? DeviceId { get; set; }

	Device device;
	/// <summary>
	/// Gets or sets the <see cref="Device"/> depends to.
	/// </summary>
	public Device Device
	{
		get => device;
		set
		{
			SetProperty(ref device, value);
		}
	}

	double hoursEstimate;
	/// <summary>
	/// Gets or sets the hours estimate. The default is 0
	/// </summary>
	public double HoursEstimate
	{
		get => hoursEstimate;
		set
		{
			SetProperty(ref hoursEstimate, value);
		}
	}

	/// <summary>
	/// This is set independently of HoursEstimate and ActualHours. No calculation or range check
	/// links them in this class.
	/// </summary>
	double hoursRemaining;
	/// <summary>
	/// Gets or sets the hours remaining. The default is 0
	/// </summary>
	public double HoursRemaining
	{
		get => hoursRemaining;
		set
		{
			SetProperty(ref hoursRemaining, value);
		}
	}

	long issues;
	/// <summary>
	/// Gets or sets the issues. The default is 0
	/// </summary>
	public long Issues
	{
		get => issues;
		set
		{
			SetProperty(ref issues, value);
		}
	}

	/// <summary>
	/// Gets or sets the id of <see cref="State"/>.
	/// </summary>
	public long? StateId { get; set; }

	DeviceState state;
	/// <summary>
	/// Gets or sets the <see cref="DeviceState"/>.
	/// </summary>
	public DeviceState State
	{
		get => state;
		set
		{
			SetProperty(ref state, value);
		}
	}

	/// <summary>
	/// Gets or sets the device state completion.
	/// </summary>
	DeviceStateCompletion? stateCompletion;
	public DeviceStateCompletion? StateCompletion
	{
		get => stateCompletion;
		set
		{
			SetProperty(ref stateCompletion, value);
		}
	}

	/// <summary>
	/// Gets or sets the updated date time in UTC.
	/// </summary>
	DateTime? updated = null;
	public DateTime? Updated
	{
		get => updated;
		set
		{
			SetProperty(ref updated, value);
		}
	}

	/// <summary>
	/// Gets or sets the id of <see cref="UpdatedBy"/>.
	/// </summary>
	public long? UpdatedById { get; set; }

	User updatedBy;
	/// <summary>
	/// Gets or sets the user who has applied the changes.
	/// <seealso cref="UpdatedById"/>
	/// </summary>
	public User UpdatedBy
	{
		get => updatedBy;
		set
		{
			SetProperty(ref updatedBy, value);
		}
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<WorkProgressReport> entity)
	{
		Configure<WorkProgressReport>(entity);

		// StateCompletion is stored as the enum member name rather than its number. Renaming a
		// member therefore breaks existing rows, while reordering members does not.
		entity.Property(p => p.StateCompletion)
			.HasConversion<string>();

		entity.HasOne(p => p.CreatedBy)
			.WithMany()
			.HasForeignKey(p => p.CreatedById)
			.OnDelete(DeleteBehavior.SetNull);

		entity.HasOne(p => p.Device)
			.WithMany(p => p.WorkProgressReports)
			.HasForeignKey(p => p.DeviceId)
			.OnDelete(DeleteBehavior.Cascade);

		// Deleting a device state also deletes every report that points to it.
		entity.HasOne(p => p.State)
			.WithMany()
			.HasForeignKey(p => p.StateId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.UpdatedBy)
			.WithMany()
			.HasForeignKey(p => p.UpdatedById)
			.OnDelete(DeleteBehavior.SetNull);

		// Only one report may exist per device and state pair. Saving a second report for the same
		// DeviceId and StateId fails, so callers must update the existing row instead.
		entity.HasIndex(p => new { p.DeviceId, p.StateId })
			.IsUnique(true);

	}

	#endregion

}
#endregion
