/*
 * Maps an organization for Entity Framework Core: its names, address, status, type and the
 * collections of contracts, employees, contacts, roles and manufactured asset models that point
 * back at it. Configure applies the base mapping, stores status and type through string
 * conversions, enforces unique Uuid and Name, and maps Address as an owned type. The
 * IsManufacturer and IsOwner checks read only the loaded Roles collection.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace LordaLin.Imms.Data.Entities;

public class Organization: 
    EntityWithId, IHasUUID, INamed, IDescribed, ICanBeDisabled, IEntityTypeConfiguration<Organization>
{
    private string? abbreviation;
    private Address? address;
    private ICollection<AssetModel>? assetModels;
    private ICollection<Contract>? contractingAgentContracts;
    private ICollection<Contract>? contractorContracts;
    private ICollection<Contract>? customerContracts;
    private string? description;
    private bool disabled;
    private ICollection<OrganizationUser>? employees;
    private OrganizationExternalStatus? externalStatus;
    private DateTime? lastModified;
    private string? name;
    private OrganizationStructure? organizationStructure;
    private ICollection<OrganizationPointOfContact>? pointsOfContact;
    private ICollection<OrganizationRole>? roles;
    private OrganizationType? type;
    private string? uuid;

    public string? Abbreviation { get => abbreviation; set => SetProperty(ref this.abbreviation, value); }

    public Address? Address { get => address; set => SetProperty(ref this.address, value); }

    /// <summary>
    /// Pairs with AssetModel.Manufacturer, so only models whose manufacturer is this organization
    /// appear here.
    /// </summary>
    [InverseProperty(nameof(AssetModel.Manufacturer))]
    public ICollection<AssetModel>? AssetModels { get => assetModels; set => SetProperty(ref assetModels, value); }

    /// <summary>
    /// Contract points at Organization three times; each of these three collections names the
    /// Contract navigation it belongs to, so EF can tell the ContractingAgent, Contractor and
    /// Customer relations apart.
    /// </summary>
    [InverseProperty(nameof(Contract.ContractingAgent))]
    public ICollection<Contract>? ContractingAgentContracts { get => contractingAgentContracts; set => SetProperty(ref this.contractingAgentContracts, value); }

    [InverseProperty(nameof(Contract.Contractor))]
    public ICollection<Contract>? ContractorContracts { get => contractorContracts; set => SetProperty(ref this.contractorContracts, value); }

    [InverseProperty(nameof(Contract.Customer))]
    public ICollection<Contract>? CustomerContracts { get => customerContracts; set => SetProperty(ref this.customerContracts, value); }

    [MaxLength(8000)]
    public string? Description { get => description; set => SetProperty(ref this.description, value); }

    public bool Disabled { get => disabled; set => SetProperty(ref this.disabled, value); }

    [InverseProperty(nameof(OrganizationUser.Organization))]
    public ICollection<OrganizationUser>? Employees { get => employees; set => SetProperty(ref this.employees, value); }

    public OrganizationExternalStatus? ExternalStatus { get => externalStatus; set => SetProperty(ref this.externalStatus, value); }

    public DateTime? LastModified { get => lastModified; set => SetProperty(ref this.lastModified, value); }

    public string? Name { get => name; set => SetProperty(ref this.name, value); }

    public OrganizationStructure? OrganizationStructure { get => organizationStructure; set => SetProperty(ref organizationStructure, value); }

    [InverseProperty(nameof(OrganizationPointOfContact.Organization))]
    public ICollection<OrganizationPointOfContact>? PointsOfContact { get => pointsOfContact; set => SetProperty(ref this.pointsOfContact, value); }

    [InverseProperty(nameof(OrganizationRole.Organization))]
    public ICollection<OrganizationRole>? Roles { get => roles; set => SetProperty(ref this.roles, value); }

    public OrganizationType? Type { get => type; set => SetProperty(ref this.type, value); }

    [MaxLength(36)]
    public string? Uuid { get => uuid; set => SetProperty(ref this.uuid, value); }


    /// <summary>
    /// Reads Roles with a null-forgiving operator, so Roles must be loaded or assigned first; a
    /// null collection throws here.
    /// </summary>
    public bool IsManufacturer => Roles!.Any(role => role.Role == OrganizationRoleEnum.Manufacturer);

    /// <summary>
    /// Owner means holding the Customer role; for example, an organization with both Manufacturer
    /// and Customer roles counts as both a manufacturer and an owner.
    /// </summary>
    public bool IsOwner => Roles!.Any(role => role.Role == OrganizationRoleEnum.Customer);


    public void Configure(EntityTypeBuilder<Organization> entity)
    {
        base.Configure(entity);

        // Both values are stored through string conversions rather than as numbers.
        entity.Property(p => p.ExternalStatus).HasConversion<string>();
        entity.Property(p => p.Type).HasConversion<string>();
        // Two organizations cannot share a Uuid or a Name; a duplicate fails on save.
        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => p.Name).IsUnique();

        // Address is mapped as an owned type of Organization, with its column setup delegated to
        // Address.Configure.
        Address.Configure(entity.OwnsOne(p => p.Address));
    }
}
