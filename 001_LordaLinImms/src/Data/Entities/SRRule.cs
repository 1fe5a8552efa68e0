/*
 * Defines the abstract base entity for SR rules and its EF Core mapping, in which every rule
 * subclass shares one table and is told apart by a string discriminator column. A rule can belong
 * to a contract, a priority and an SR category, and it records who created and last updated it,
 * along with its creation, update, modification and last-run times. Navigations and scalar values
 * sit in backing fields and are assigned through SetProperty, while the foreign-key ids are plain
 * auto-properties that EF Core fills alongside them. EF Core calls Configure while building the
 * model, and it fixes the delete behaviour of each relationship it declares.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

#region class definition

public abstract class SRRule : EntityWithId, INamed, IDescribed, IHasLastModified, IHasContract, IEntityTypeConfiguration<SRRule>
{
    #region property: ContractId

    #region property definition: ContractId

    /// <summary>
    /// Foreign key for Contract; nullable, so a rule need not belong to a contract, and Configure
    /// makes deleting the contract delete its rules.
    /// </summary>
    public long? ContractId { get; set; }

    #endregion

    #endregion
    #region property: Contract

    #region member data: Contract

    private Contract contract;

    #endregion

    #region property definition: Contract

    public Contract Contract
    {
        get => this.contract;
        set => this.SetProperty(ref this.contract, value);
    }

    #endregion

    #endregion
    #region property: Created

    #region member data: Created

    private DateTime? created;

    #endregion

    #region property definition: Created

    public DateTime? Created
    {
        get => this.created;
        set => this.SetProperty(ref this.created, value);
    }

    #endregion

    #endregion
    #region property: CreatedById

    #region property definition: CreatedById

    public long? CreatedById { get; set; }

    #endregion

    #endregion
    #region property: CreatedBy

    #region member data: CreatedBy

    private User createdBy;

    #endregion

    #region property definition: CreatedBy

    public User CreatedBy
    {
        get => this.createdBy;
        set => this.SetProperty(ref this.createdBy, value);
    }

    #endregion

    #endregion
    #region property: DeactivationRequested

    #region member data: DeactivationRequested

    /// <summary>
    /// Starts false, so a newly created rule has no deactivation requested until something sets it.
    /// </summary>
    private Boolean deactivationRequested = false;

    #endregion

    #region property definition: DeactivationRequested

    public Boolean DeactivationRequested
    {
        get => this.deactivationRequested;
        set => this.SetProperty(ref this.deactivationRequested, value);
    }

    #endregion

    #endregion
    #region property: Description

    #region member data: Description

    private String description;

    #endregion

    #region property definition: Description

    /// <summary>
    /// EF Core takes 8000 as the maximum length of the description column.
    /// </summary>
    [MaxLength(8000)]
    public String Description
    {
        get => this.description;
        set => this.SetProperty(ref this.description, value);
    }

    #endregion

    #endregion
    #region property: LastExecuted

    #region member data: LastExecuted

    private DateTime? lastExecuted;

    #endregion

    #region property definition: LastExecuted

    public DateTime? LastExecuted
    {
        get => this.lastExecuted;
        set => this.SetProperty(ref this.lastExecuted, value);
    }

    #endregion

    #endregion
    #region property: LastModified

    #region member data: LastModified

    private DateTime? lastModified;

    #endregion

    #region property definition: LastModified

    public DateTime? LastModified
    {
        get => this.lastModified;
        set => this.SetProperty(ref this.lastModified, value);
    }

    #endregion

    #endregion
    #region property: Name

    #region member data: Name

    private String name;

    #endregion

    #region property definition: Name

    public String Name
    {
        get => this.name;
        set => this.SetProperty(ref this.name, value);
    }

    #endregion

    #endregion
    #region property: PriorityId

    #region property definition: PriorityId

    public long? PriorityId { get; set; }

    #endregion

    #endregion
    #region property: Priority

    #region member data: Priority

    private Priority priority;

    #endregion

    #region property definition: Priority

    public Priority Priority
    {
        get => this.priority;
        set => this.SetProperty(ref this.priority, value);
    }

    #endregion

    #endregion
    #region property: SrCategoryId

    #region property definition: SrCategoryId

    public long? SrCategoryId { get; set; }

    #endregion

    #endregion
    #region property: SrCategory

    #region member data: SrCategory

    private SRCategory srCategory;

    #endregion

    #region property definition: SrCategory

    public SRCategory SrCategory
    {
        get => this.srCategory;
        set => this.SetProperty(ref this.srCategory, value);
    }

    #endregion

    #endregion
    #region property: Srs

    #region member data: Srs

    private ICollection<SR> srs;

    #endregion

    #region property definition: Srs

    /// Related junctions Fields
    public ICollection<SR> Srs
    {
        get => this.srs;
        set => this.SetProperty(ref this.srs, value);
    }

    #endregion

    #endregion
    #region property: Status

    #region member data: Status

    /// <summary>
    /// Nullable, so a rule may have no status; Configure stores the enum by its name as text, so
    /// renaming a SRRuleStatus member breaks rows already saved, while reordering members does not.
    /// </summary>
    private SRRuleStatus? status;

    #endregion

    #region property definition: Status

    public SRRuleStatus? Status
    {
        get => this.status;
        set => this.SetProperty(ref this.status, value);
    }

    #endregion

    #endregion
    #region property: Updated

    #region member data: Updated

    private DateTime? updated;

    #endregion

    #region property definition: Updated

    public DateTime? Updated
    {
        get => this.updated;
        set => this.SetProperty(ref this.updated, value);
    }

    #endregion

    #endregion
    #region property: UpdatedById

    #region property definition: UpdatedById

    public long? UpdatedById { get; set; }

    #endregion

    #endregion
    #region property: UpdatedBy

    #region member data: UpdatedBy

    private User updatedBy;

    #endregion

    #region property definition: UpdatedBy

    public User UpdatedBy
    {
        get => this.updatedBy;
        set => this.SetProperty(ref this.updatedBy, value);
    }

    #endregion

    #endregion
    #region method: Configure

    # region method definition: Configure

    public void Configure(EntityTypeBuilder<SRRule> entity)
    {
        /// https://docs.microsoft.com/en-us/ef/core/modeling/inheritance
        this.Configure<SRRule>(entity);
        // Because SRRule is abstract, only derived rule types are stored; the column named by
        // DiscriminatorColumn holds a string per row that identifies its concrete type, so EF Core
        // can load the right subclass.
        entity.HasDiscriminator<String>(DiscriminatorColumn);
        /// Property
        entity.Property(p => p.Status).HasConversion<String>();
        // Deleting a contract, priority or SR category (this line and the next two) deletes the
        // rules that point at it.
        entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Cascade);
        // Deleting a user keeps the rule and sets CreatedById, and UpdatedById below, to null,
        // which the nullable long? keys allow.
        entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.Priority).WithMany().HasForeignKey(p => p.PriorityId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.SrCategory).WithMany().HasForeignKey(p => p.SrCategoryId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);
    }

    #endregion

    #endregion

    #region constructor for EF Core: SRRule()

    /// <summary>
    /// Protected because the class is abstract; EF Core uses this parameterless constructor when it
    /// materialises derived rules.
    /// </summary>
    protected SRRule() { }

    #endregion
}

#endregion
