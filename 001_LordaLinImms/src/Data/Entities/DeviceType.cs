/*
 * Defines the stored shape of a device type and its EF Core mapping in one class. Each mapped
 * property passes its value through SetProperty on a private backing field. Configure first
 * applies the base type's mapping, then stores the device class as text and links an optional
 * current template and state machine that are cleared, not cascaded, when deleted. Name and Uuid
 * must each be unique. The Is* helpers read the class field to tell system, link, link-point and
 * component types apart.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
	public class DeviceType : EntityType, IEntityTypeConfiguration<DeviceType>
	{
		#region Properties

		/// <summary>
		/// Paired with DeviceTypeAllowedConnection.MainType, matching its WithMany(p =&gt;
		/// p.AllowedConnections). That class's LinkType side has no inverse, so this collection
		/// holds only rows where this type is the main one.
		/// </summary>
		[InverseProperty(nameof(DeviceTypeAllowedConnection.MainType))]
		public ICollection<DeviceTypeAllowedConnection> AllowedConnections
		{
			get => _allowedConnections;
			set => SetProperty(ref _allowedConnections, value);
		}
		public bool AllowedConnectionsByPort
		{
			get => _allowedConnectionsByPort;
			set => SetProperty(ref _allowedConnectionsByPort, value);
		}

		[InverseProperty(nameof(DeviceTypeAttribute.DeviceType))]
		public ICollection<DeviceTypeAttribute> Attributes
		{
			get => _attributes;
			set => SetProperty(ref _attributes, value);
		}
		/// <summary>
		/// Foreign key for CurrentTemplate. Configure maps it with WithMany() and SetNull, so
		/// deleting the template clears this id and keeps the device type. It is separate from
		/// Templates, which pairs with AssemblyTemplate.DeviceType.
		/// </summary>
		public long? CurrentTemplateId { get; set; }
		public AssemblyTemplate? CurrentTemplate
		{
			get => _currentTemplate;
			set => SetProperty(ref _currentTemplate, value);
		}
		public DeviceClass? DeviceClass
		{
			get => _deviceClass;
			set => SetProperty(ref _deviceClass, value);
		}
		[InverseProperty(nameof(Device.Type))]
		public ICollection<Device> Devices
		{
			get => _devices;
			set => SetProperty(ref _devices, value);
		}
		[InverseProperty(nameof(WorkFormDeviceType.DeviceType))]
		public ICollection<WorkFormDeviceType> Forms
		{
			get => _forms;
			set => SetProperty(ref _forms, value);
		}
		public bool IncludeWorkProgressReport
		{
			get => _includeWorkProgressReport;
			set => SetProperty(ref _includeWorkProgressReport, value);
		}
		[InverseProperty(nameof(DeviceLinkTypeDeviceType.DeviceType))]
		public ICollection<DeviceLinkTypeDeviceType> LinkType
		{
			get => _linkType;
			set => SetProperty(ref _linkType, value);
		}
		[InverseProperty(nameof(AssemblyTemplateElementLinkEavValueMatch.Type))]
		public ICollection<AssemblyTemplateElementLinkEavValueMatch> LinkTypeMatch
		{
			get => _linkTypeMatch;
			set => SetProperty(ref _linkTypeMatch, value);
		}
		/// <summary>
		/// Foreign key for Machine, paired with DeviceStateMachine.Types. SetNull means deleting
		/// the machine leaves its types without one instead of deleting them.
		/// </summary>
		public long? MachineId { get; set; }
		public DeviceStateMachine? Machine
		{
			get => _machine;
			set => SetProperty(ref _machine, value);
		}
		[InverseProperty(nameof(PMPlanDeviceType.DeviceType))]
		public ICollection<PMPlanDeviceType> PmPlanDeviceTypes
		{
			get => _pmPlanDeviceTypes;
			set => SetProperty(ref _pmPlanDeviceTypes, value);
		}
		[InverseProperty(nameof(PMRuleDeviceType.DeviceType))]
		public ICollection<PMRuleDeviceType> PmRuleDeviceTypes
		{
			get => _pmRuleDeviceTypes;
			set => SetProperty(ref _pmRuleDeviceTypes, value);
		}
		public bool PortsRequired
		{
			get => _portsRequired;
			set => SetProperty(ref _portsRequired, value);
		}
		public bool SupportsAssets
		{
			get => _supportsAssets;
			set => SetProperty(ref _supportsAssets, value);
		}

		[InverseProperty(nameof(AssemblyTemplate.DeviceType))]
		public ICollection<AssemblyTemplate> Templates
		{
			get => _templates;
			set => SetProperty(ref _templates, value);
		}

		#endregion

		#region Methods

		public void Configure(EntityTypeBuilder<DeviceType> entity)
		{
			// Applies the base type's mapping before the type-specific settings below.
			Configure<DeviceType>(entity);

			// Stores the enum member's name as text, so renaming a DeviceClass member leaves
			// existing rows with names that no longer match, while reordering members does not.
			entity
				.Property(p => p.DeviceClass)
				.HasConversion<string>()
				;
			entity
				.HasOne(p => p.CurrentTemplate)
				.WithMany()
				.HasForeignKey(p => p.CurrentTemplateId)
				.OnDelete(DeleteBehavior.SetNull)
				;
			entity
				.HasOne(p => p.Machine)
				.WithMany(p => p.Types)
				.HasForeignKey(p => p.MachineId)
				.OnDelete(DeleteBehavior.SetNull)
				;
			// Two device types may not share a Uuid or a Name, so saving a duplicate of either
			// fails at the database.
			entity.HasIndex(p => p.Uuid).IsUnique();
			entity.HasIndex(p => p.Name).IsUnique();
		}

		#endregion

		private ICollection<DeviceTypeAllowedConnection>? _allowedConnections;
		private bool _allowedConnectionsByPort;
		private ICollection<DeviceTypeAttribute>? _attributes;
		private AssemblyTemplate? _currentTemplate;
		private DeviceClass? _deviceClass;
		private ICollection<Device>? _devices;
		private ICollection<WorkFormDeviceType>? _forms;
		private bool _includeWorkProgressReport;
		private ICollection<DeviceLinkTypeDeviceType>? _linkType;
		private ICollection<AssemblyTemplateElementLinkEavValueMatch>? _linkTypeMatch;
		private DeviceStateMachine? _machine;
		private ICollection<PMPlanDeviceType>? _pmPlanDeviceTypes;
		private ICollection<PMRuleDeviceType>? _pmRuleDeviceTypes;
		private bool _portsRequired;
		private bool _supportsAssets;
		private ICollection<AssemblyTemplate>? _templates;

		/// <summary>
		/// These compare the backing field directly, so a type whose DeviceClass is null reports
		/// false for all four.
		/// </summary>
		public bool IsSystem => _deviceClass == Client.DeviceClass.System;
		public bool IsLinkType => _deviceClass == Client.DeviceClass.Link;
		public bool IsTerminationType => _deviceClass == Client.DeviceClass.LinkPoint;
		public bool IsComponentType => _deviceClass == Client.DeviceClass.Component;
	}
}
