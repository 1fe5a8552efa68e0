/*
 * Maps a device row for Entity Framework Core and adds read-only helpers over its loaded
 * relations. Each property is backed by a private field and written through SetProperty, and each
 * collection is paired with its inverse navigation by an attribute. Configure applies the base
 * mapping, then sets the foreign keys, delete rules and indexes for the device's references. The
 * helpers build a display name, check whether asset operations are allowed, filter active
 * contracts, find the latest completed task, and flatten the typed custom-field collections into
 * one list of IEavValue.
 */
namespace LordaLin.Imms.Data.Entities;

using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

/// <summary>
/// A device is a specific instance of a device type.
/// </summary>
public class Device : DeviceBase, IEntityTypeConfiguration<Device>, ICustomFieldValues, ISearchableCustomFieldValues
{
	private ICollection<DeviceAttributeChoice> choiceFields;
	private ICollection<DeviceCompositionCompliance> compositionCompliance;
	private DateTime? compositionValidationDate;
	private ICollection<DeviceConnection> connections;
	private ICollection<DeviceContract> contracts;
	private ICollection<DeviceTask> deviceTasks;
	private ICollection<DeviceAttributeDouble> doubleFields;
	private ICollection<DeviceAttributeFile> fileFields;
	private ICollection<DeviceIncompliance> incompliances;
	private ICollection<DeviceAttributeLong> longFields;
	private bool markedForPurge;
	private ICollection<PMPlanDevice> pmPlanDevices;
	private bool preventCompositionValidation;
	private long problemSRs;
	private ICollection<DeviceStateUpdateRecord> stateUpdateRecords;
	private ICollection<DeviceAttributeString> stringFields;
	private ICollection<DeviceAttributeDatetime> timeFields;
	private ICollection<WorkProgressReport> workProgressReports;
	private string? notPermittedAttributesWithValues;
	private string? accModelViewerUrl;

	/// <summary>
	/// All device ChoiceField instances for this device.
	/// </summary>
	[InverseProperty(nameof(DeviceAttributeChoice.Device))]
	public ICollection<DeviceAttributeChoice> ChoiceFields
	{
		get => this.choiceFields;
		set => this.SetProperty(ref this.choiceFields, value);
	}

	[InverseProperty(nameof(DeviceCompositionCompliance.Device))]
	public ICollection<DeviceCompositionCompliance> CompositionCompliance
	{
		get => this.compositionCompliance;
		set => this.SetProperty(ref this.compositionCompliance, value);
	}

	public DateTime? CompositionValidationDate
	{
		get => this.compositionValidationDate;
		set => this.SetProperty(ref this.compositionValidationDate, value);
	}

	[InverseProperty(nameof(DeviceConnection.Connection))] //Non intuitive, because of its attribute's name.
	public ICollection<DeviceConnection> Connections
	{
		get => this.connections;
		set => this.SetProperty(ref this.connections, value);
	}

	[InverseProperty(nameof(DeviceContract.Device))]
	public ICollection<DeviceContract> Contracts
	{
		get => this.contracts;
		set => this.SetProperty(ref this.contracts, value);
	}

	[InverseProperty(nameof(DeviceTask.Device))]
	public ICollection<DeviceTask> DeviceTasks
	{
		get => this.deviceTasks;
		set => this.SetProperty(ref this.deviceTasks, value);
	}

	[InverseProperty(nameof(DeviceAttributeDouble.Device))]
	public ICollection<DeviceAttributeDouble> DoubleFields
	{
		get => this.doubleFields;
		set => this.SetProperty(ref this.doubleFields, value);
	}

	[InverseProperty(nameof(DeviceAttributeFile.Device))]
	public ICollection<DeviceAttributeFile> FileFields
	{
		get => this.fileFields;
		set => this.SetProperty(ref this.fileFields, value);
	}

	[InverseProperty(nameof(DeviceIncompliance.Device))]
	public ICollection<DeviceIncompliance> Incompliances
	{
		get => this.incompliances;
		set => this.SetProperty(ref this.incompliances, value);
	}

	[InverseProperty(nameof(DeviceAttributeLong.Device))]
	public ICollection<DeviceAttributeLong> LongFields
	{
		get => this.longFields;
		set => this.SetProperty(ref this.longFields, value);
	}

	public bool MarkedForPurge
	{
		get => this.markedForPurge;
		set => this.SetProperty(ref this.markedForPurge, value);
	}

	[InverseProperty(nameof(PMPlanDevice.Device))]
	public ICollection<PMPlanDevice> PmPlanDevices
	{
		get => this.pmPlanDevices;
		set => this.SetProperty(ref this.pmPlanDevices, value);
	}

	public bool PreventCompositionValidation
	{
		get => this.preventCompositionValidation;
		set => this.SetProperty(ref this.preventCompositionValidation, value);
	}

	public long ProblemSRs
	{
		get => this.problemSRs;
		set => this.SetProperty(ref this.problemSRs, value);
	}

	[InverseProperty(nameof(DeviceStateUpdateRecord.Device))]
	public ICollection<DeviceStateUpdateRecord> StateUpdateRecords
	{
		get => this.stateUpdateRecords;
		set => this.SetProperty(ref this.stateUpdateRecords, value);
	}

	[InverseProperty(nameof(DeviceAttributeString.Device))]
	public ICollection<DeviceAttributeString> StringFields
	{
		get => this.stringFields;
		set => this.SetProperty(ref this.stringFields, value);
	}

	[InverseProperty(nameof(DeviceAttributeDatetime.Device))]
	public ICollection<DeviceAttributeDatetime> TimeFields
	{
		get => this.timeFields;
		set => this.SetProperty(ref this.timeFields, value);
	}

	[InverseProperty(nameof(WorkProgressReport.Device))]
	public ICollection<WorkProgressReport> WorkProgressReports
	{
		get => this.workProgressReports;
		set => this.SetProperty(ref this.workProgressReports, value);
	}

	public string? NotPermittedAttributesWithValues
	{
		get => this.notPermittedAttributesWithValues;
		set => this.SetProperty(ref this.notPermittedAttributesWithValues, value);
	}

	public string? AccModelViewerUrl
	{
		get => this.accModelViewerUrl;
		set => this.SetProperty(ref this.accModelViewerUrl, value);
	}

	/// <inheritdoc />
	public void Configure(EntityTypeBuilder<Device> entity)
	{
		// Runs the shared base configuration before the device-specific relationships below are
		// added.
		this.Configure<Device>(entity);

		entity
			.HasOne(p => p.Asset)
			.WithMany(p => p.Devices)
			.HasForeignKey(p => p.AssetId)
			.OnDelete(DeleteBehavior.SetNull);

		// The asset, location, parent, state and type references only null the key when their
		// target is deleted, but deleting a lead time profile deletes every device that uses it.
		entity
			.HasOne(p => p.LeadTimeProfile)
			.WithMany(p => p.Devices)
			.HasForeignKey(p => p.LeadTimeProfileId)
			.OnDelete(DeleteBehavior.Cascade);

		entity
			.HasOne(p => p.Location)
			.WithMany(p => p.Devices)
			.HasForeignKey(p => p.LocationId)
			.OnDelete(DeleteBehavior.SetNull);

		// Self-reference: deleting a parent device sets ParentId to null on its children, so the
		// children remain instead of being deleted with it.
		entity
			.HasMany(p => p.Children)
			.WithOne(p => p.Parent)
			.HasForeignKey(p => p.ParentId)
			.OnDelete(DeleteBehavior.SetNull);

		// WithMany() has no navigation, so the state entity keeps no collection of its devices.
		entity
			.HasOne(p => p.State)
			.WithMany()
			.HasForeignKey(p => p.StateId)
			.OnDelete(DeleteBehavior.SetNull);

		entity
			.HasOne(p => p.Type)
			.WithMany(p => p.Devices)
			.HasForeignKey(p => p.TypeId)
			.OnDelete(DeleteBehavior.SetNull);

		// MaterializedPath is an owned type stored with the device, and its Path must be unique,
		// so no two devices can share one path.
		entity.OwnsOne(p => p.MaterializedPath)
			  .HasIndex(p => p.Path)
			  .IsUnique();
	
		entity.HasIndex(p => p.Uuid)
			  .IsUnique();
		
		// Plain, non-unique indexes on name, display name, tag and the purge flag.
		entity.HasIndex(p => p.Name);
		entity.HasIndex(p => p.DisplayName);
		entity.HasIndex(p => p.Tag);
		entity.HasIndex(p => p.MarkedForPurge);
	}

	/// <summary>
	/// E.g. DisplayName "Pump A" and Name "P-01" give "Pump A (P-01)"; a null, empty or
	/// whitespace-only DisplayName yields Name alone.
	/// </summary>
	public string ResolveName => !string.IsNullOrWhiteSpace(this.DisplayName) ? this.DisplayName + " (" + this.Name + ")" : this.Name;

	public bool IsAssetOperationAllowed
	{
		get
		{
			var type = this.Type;

			// All four conditions must hold: an unset Type gives false, and so does a system or
			// link type even when it supports assets.
			return type != null && type.SupportsAssets && !type.IsSystem && !type.IsLinkType;
		  }
	}

	/// <summary>
	/// A URL that is only whitespace counts as no model.
	/// </summary>
	public bool HasAccModel => !string.IsNullOrWhiteSpace(this.AccModelViewerUrl);

	public List<Contract> GetActiveContracts()
	{
		// A null Contracts collection yields an empty list; otherwise each link's Contract
		// navigation is read for IsActive, so those contracts must be loaded.
		return this.Contracts?.Where(it => it.Contract.IsActive)
						.Select(it => it.Contract)
						.ToList() ?? [];
	}

	public HashSet<long> GetActiveContractIds()
	{
		// Uses the same active filter as GetActiveContracts but returns each link's ContractId,
		// and the set drops duplicate ids.
		return this.Contracts?.Where(it => it.Contract.IsActive)
						.Select(it => it.ContractId)
						.ToHashSet() ?? [];
	}

	/// <summary>
	///  Returns the latest completed task based on the last transition date. 
	/// </summary>
	public ImmsTask? LastCompletedTask(DateTime? lastTransitionDate)
	{
		// There is no null fallback here, unlike in the contract helpers, so DeviceTasks must be
		// loaded before calling.
		if(this.DeviceTasks.Count == 0)
			return null; // No device tasks.
		
		// Only tasks that are Completed and carry a completion time take part; a completed task
		// without a timestamp is ignored.
		var q = this.DeviceTasks.Where(it => it.Status == TaskStatus.Completed && it.Completed.HasValue);
		
		// The comparison is strict: with lastTransitionDate 10:00, a task completed at exactly
		// 10:00 is skipped and one at 10:01 qualifies. Without a date, every completed task
		// counts.
		if (lastTransitionDate.HasValue)
			q = q.Where(it => it.Completed > lastTransitionDate.Value);

		// MaxBy gives the task with the latest Completed time, or null when the filter left
		// nothing.
		return q.MaxBy(it => it.Completed);
	}

	/// <inheritdoc />
	public ICollection<IEavValue> GetCustomFieldValues()
	{
		// Joins the six typed value collections in a fixed order (choice, double, file, long,
		// string, datetime); a null collection adds nothing.
		var rc = new List<IEavValue>();

		rc.AddRange(this.ChoiceFields ?? Array.Empty<DeviceAttributeChoice>());
		rc.AddRange(this.DoubleFields ?? Array.Empty<DeviceAttributeDouble>());
		rc.AddRange(this.FileFields ?? Array.Empty<DeviceAttributeFile>());
		rc.AddRange(this.LongFields ?? Array.Empty<DeviceAttributeLong>());
		rc.AddRange(this.StringFields ?? Array.Empty<DeviceAttributeString>());
		rc.AddRange(this.TimeFields ?? Array.Empty<DeviceAttributeDatetime>());

		return rc;
	}

	public IEnumerable<IEavValue> GetSearchableCustomFieldValues()
	{
		// Leaves out choice and datetime values, so only double, file, long and string values are
		// returned as searchable.
		var rc = new List<IEavValue>();

		rc.AddRange(this.DoubleFields ?? Array.Empty<DeviceAttributeDouble>());
		rc.AddRange(this.FileFields ?? Array.Empty<DeviceAttributeFile>());
		rc.AddRange(this.LongFields ?? Array.Empty<DeviceAttributeLong>());
		rc.AddRange(this.StringFields ?? Array.Empty<DeviceAttributeString>());

		return rc;
	}
}
