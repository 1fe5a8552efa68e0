/*
 * Entity Framework Core entity classes for SR history records and their typed attribute values, SR
 * initial symptoms, SR-to-SR links and link types, logical states, machine transitions and
 * processors. Each class holds its data in properties whose setters go through SetProperty. Each
 * class also configures its own mapping as an IEntityTypeConfiguration, usually by running the
 * shared Configure<T> extension first and then adding relationships, delete behaviour and indexes.
 * SRHistory is the parent of six value collections, and each value row points back through
 * HistoryId with cascade delete, so removing a history removes its values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A history row references one SR through SrId and keeps its own category, state, priority,
/// location, contract, creator and transaction, plus six child collections of typed attribute
/// values.
/// </summary>
public class SRHistory : EntityWithId,
    IEntityTypeConfiguration<SRHistory>,
    IHasContract,
    Client.INamed, Client.IHasLastModified
{
    /// <summary>
    /// Nullable so that the SetNull delete rule in Configure can clear it when the referenced
    /// category is deleted; the other lookup ids below work the same way.
    /// </summary>
    public long? CategoryId { get; set; }
    public SRCategory? Category
    {
        get => category;
        set => SetProperty(ref category, value);
    }
    SRCategory? category;

    /// <summary>
    /// InverseProperty ties this collection to SRHistoryChoice.History, so EF treats it as the
    /// relationship configured in SRHistoryChoice.Configure instead of inferring a second one; the
    /// other value collections are paired the same way.
    /// </summary>
    [InverseProperty(nameof(SRHistoryChoice.History))]
    public ICollection<SRHistoryChoice>? ChoiceFields
    {
        get => choiceFields;
        set => SetProperty(ref choiceFields, value);
    }
    ICollection<SRHistoryChoice>? choiceFields;

    /// <summary>
    /// Deleting the referenced contract deletes this history row, because the relationship is
    /// configured with Cascade.
    /// </summary>
    public long? ContractId { get; set; }
    public Contract? Contract
    {
        get => contract;
        set => SetProperty(ref contract, value);
    }
    Contract? contract;

    public DateTime? Created
    {
        get => created;
        set => SetProperty(ref created, value);
    }
    DateTime? created;

    public long? CreatedById { get; set; }
    public User? CreatedBy
    {
        get => createdBy;
        set => SetProperty(ref createdBy, value);
    }
    User? createdBy;

    [InverseProperty(nameof(SRHistoryDouble.History))]
    public ICollection<SRHistoryDouble>? DoubleFields
    {
        get => doubleFields;
        set => SetProperty(ref doubleFields, value);
    }
    ICollection<SRHistoryDouble>? doubleFields;

    [InverseProperty(nameof(SRHistoryFile.History))]
    public ICollection<SRHistoryFile>? FileFields
    {
        get => fileFields;
        set => SetProperty(ref fileFields, value);
    }
    ICollection<SRHistoryFile>? fileFields;

    public DateTime? LastModified
    {
        get => lastModified;
        set => SetProperty(ref lastModified, value);
    }
    DateTime? lastModified;

    public long? LocationId { get; set; }
    public Location? Location
    {
        get => location;
        set => SetProperty(ref location, value);
    }
    Location? location;

    [InverseProperty(nameof(SRHistoryLong.History))]
    public ICollection<SRHistoryLong>? LongFields
    {
        get => longFields;
        set => SetProperty(ref longFields, value);
    }
    ICollection<SRHistoryLong>? longFields;

    /// <summary>
    /// MaxLength sets the mapped column length to 1000; Number below has no such limit.
    /// </summary>
    [MaxLength(1000)]
    public string? Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }
    string? name;

    public string? Number
    {
        get => number;
        set => SetProperty(ref number, value);
    }
    string? number;

    public long? PriorityId { get; set; }
    public Priority? Priority
    {
        get => priority;
        set => SetProperty(ref priority, value);
    }
    Priority? priority;

    public DateTime? ReportedOn
    {
        get => reportedOn;
        set => SetProperty(ref reportedOn, value);
    }
    DateTime? reportedOn;

    /// <summary>
    /// Deleting the SR deletes all of its history rows, because this relationship is configured
    /// with Cascade.
    /// </summary>
    public long? SrId { get; set; }
    public SR? Sr
    {
        get => sr;
        set => SetProperty(ref sr, value);
    }
    SR? sr;

    public long? StateId { get; set; }
    public SRState? State
    {
        get => state;
        set => SetProperty(ref state, value);
    }
    SRState? state;

    [InverseProperty(nameof(SRHistoryString.History))]
    public ICollection<SRHistoryString>? StringFields
    {
        get => stringFields;
        set => SetProperty(ref stringFields, value);
    }
    ICollection<SRHistoryString>? stringFields;

    [InverseProperty(nameof(SRHistoryDatetime.History))]
    public ICollection<SRHistoryDatetime>? TimeFields
    {
        get => timeFields;
        set => SetProperty(ref timeFields, value);
    }
    ICollection<SRHistoryDatetime>? timeFields;

    /// <summary>
    /// Stored as text through the conversion at the end of Configure, so rows already stored must
    /// still convert back to this type.
    /// </summary>
    public Client.SRTransactionType? Transaction
    {
        get => transaction;
        set => SetProperty(ref transaction, value);
    }
    Client.SRTransactionType? transaction;

    /// <summary>
    /// Runs the shared configuration for the type first, then adds the relationships and the
    /// Transaction conversion.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRHistory> entity)
    {
        this.Configure<SRHistory>(entity);

        // Category, CreatedBy, Location, Priority and State use SetNull, so deleting one of them
        // keeps the history row with that id cleared; Contract and Sr use Cascade and remove the
        // row instead.
        entity.HasOne(p => p.Category)
            .WithMany()
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Location)
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Priority)
            .WithMany()
            .HasForeignKey(p => p.PriorityId)
            .OnDelete(DeleteBehavior.SetNull);

        // WithMany() has no inverse navigation, so SR exposes no collection of its histories in
        // this mapping.
        entity.HasOne(p => p.Sr)
            .WithMany()
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.SetNull);

        // Saves the text form of Transaction instead of a number; reads parse that text back into
        // the type.
        entity.Property(p => p.Transaction).HasConversion<string>();
    }
}

/// <summary>
/// One choice value of a history row; deleting the history cascades to it.
/// </summary>
public class SRHistoryChoice : EavChoiceValue, IEntityTypeConfiguration<SRHistoryChoice>
{
    public long? HistoryId { get; set; }
    public SRHistory? History
    {
        get => history;
        set => SetProperty(ref history, value);
    }
    SRHistory? history;

    public void Configure(EntityTypeBuilder<SRHistoryChoice> entity)
    {
        this.Configure<SRHistoryChoice>(entity);

        entity.HasOne(p => p.History)
            .WithMany(p => p.ChoiceFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);

        // Unique index so that no two choice rows share a Uuid.
        entity.HasIndex(p => p.Uuid).IsUnique();
        // Serves lookups by attribute and chosen value across all histories.
        entity.HasIndex(p => new { p.AttributeId, p.ValueId });
        // Not unique, so one history may hold several choice rows for the same attribute.
        entity.HasIndex(p => new { p.HistoryId, p.AttributeId });
    }
}

/// <summary>
/// One date-time value of a history row, reached from SRHistory.TimeFields; it uses the same key,
/// cascade and index pattern as SRHistoryChoice, with the value itself indexed alongside
/// AttributeId.
/// </summary>
public class SRHistoryDatetime : EavDatetime, IEntityTypeConfiguration<SRHistoryDatetime>
{
    public long? HistoryId { get; set; }
    public SRHistory? History
    {
        get => history;
        set => SetProperty(ref history, value);
    }
    SRHistory? history;

    public void Configure(EntityTypeBuilder<SRHistoryDatetime> entity)
    {
        this.Configure<SRHistoryDatetime>(entity);

        entity.HasOne(p => p.History)
            .WithMany(p => p.TimeFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.AttributeId, p.Value });
        entity.HasIndex(p => new { p.HistoryId, p.AttributeId });
    }
}

/// <summary>
/// One double value of a history row, mapped like SRHistoryDatetime.
/// </summary>
public class SRHistoryDouble : EavDouble, IEntityTypeConfiguration<SRHistoryDouble>
{
    public long? HistoryId { get; set; }
    public SRHistory? History
    {
        get => history;
        set => SetProperty(ref history, value);
    }
    SRHistory? history;

    public void Configure(EntityTypeBuilder<SRHistoryDouble> entity)
    {
        this.Configure<SRHistoryDouble>(entity);

        entity.HasOne(p => p.History)
            .WithMany(p => p.DoubleFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.AttributeId, p.Value });
        entity.HasIndex(p => new { p.HistoryId, p.AttributeId });
    }
}

/// <summary>
/// One file value of a history row. Its foreign key is stored in a column named SrHistoryId, and
/// Configure adds only the (HistoryId, AttributeId) index.
/// </summary>
public class SRHistoryFile : EavFile, IEntityTypeConfiguration<SRHistoryFile>
{
    /// <summary>
    /// Column maps the HistoryId property to the SrHistoryId database column, so queries keep using
    /// the property name.
    /// </summary>
    [Column("SrHistoryId")]
    public long? HistoryId { get; set; }
    public SRHistory? History
    {
        get => history;
        set => SetProperty(ref history, value);
    }
    SRHistory? history;

    public void Configure(EntityTypeBuilder<SRHistoryFile> entity)
    {
        this.Configure<SRHistoryFile>(entity);

        entity.HasOne(p => p.History)
            .WithMany(p => p.FileFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => new { p.HistoryId, p.AttributeId });
    }
}

/// <summary>
/// One long value of a history row, mapped like SRHistoryDatetime.
/// </summary>
public class SRHistoryLong : EavLong, IEntityTypeConfiguration<SRHistoryLong>
{
    public long? HistoryId { get; set; }
    public SRHistory? History
    {
        get => history;
        set => SetProperty(ref history, value);
    }
    SRHistory? history;

    public void Configure(EntityTypeBuilder<SRHistoryLong> entity)
    {
        this.Configure<SRHistoryLong>(entity);

        entity.HasOne(p => p.History)
            .WithMany(p => p.LongFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.AttributeId, p.Value });
        entity.HasIndex(p => new { p.HistoryId, p.AttributeId });
    }
}

/// <summary>
/// One string value of a history row; unlike the long, double and datetime rows, it has no
/// (AttributeId, Value) index.
/// </summary>
public class SRHistoryString : EavString, IEntityTypeConfiguration<SRHistoryString>
{
    public long? HistoryId { get; set; }
    public SRHistory? History
    {
        get => history;
        set => SetProperty(ref history, value);
    }
    SRHistory? history;

    public void Configure(EntityTypeBuilder<SRHistoryString> entity)
    {
        this.Configure<SRHistoryString>(entity);

        entity.HasOne(p => p.History)
            .WithMany(p => p.StringFields)
            .HasForeignKey(p => p.HistoryId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.HistoryId, p.AttributeId });
    }
}

/// <summary>
/// Joins an SR to a symptom under an initial device issue; the unique triple index allows one row
/// per combination.
/// </summary>
public class SRInitialSymptom : EntityWithId, Client.IHasUUID, IHasCompositeKey, IEntityTypeConfiguration<SRInitialSymptom>
{
    public long? InitialDeviceIssueId { get; set; }
    public InitialDeviceIssue? InitialDeviceIssue
    {
        get => initialDeviceIssue;
        set => SetProperty(ref initialDeviceIssue, value);
    }
    InitialDeviceIssue? initialDeviceIssue;

    public long? SrId { get; set; }
    public SR? Sr
    {
        get => sr;
        set => SetProperty(ref sr, value);
    }
    SR? sr;

    public long? SymptomId { get; set; }
    public Symptom? Symptom
    {
        get => symptom;
        set => SetProperty(ref symptom, value);
    }
    Symptom? symptom;

    [MaxLength(36)]
    public string? Uuid
    {
        get => uuid;
        set => SetProperty(ref uuid, value);
    }
    string? uuid;

    /// <summary>
    /// Non-null only when all three navigations are loaded and each Id is above 0; otherwise a null
    /// navigation makes its comparison false. For example, Sr.Id 5, InitialDeviceIssue.Id 7 and
    /// Symptom.Id 0 give null, while 5, 7 and 9 give CompositeOf(CompositeOf(Sr, issue), symptom).
    /// </summary>
    [NotMapped]
    public object? CompositeKey => Sr?.Id > 0 && InitialDeviceIssue?.Id > 0 && Symptom?.Id > 0 ? UniqueKey.CompositeOf(UniqueKey.CompositeOf(UniqueKey.Of(Sr), UniqueKey.Of(InitialDeviceIssue)), UniqueKey.Of(Symptom)) : null;
    /// <summary>
    /// Loads the three navigations that CompositeKey reads; the Cast requires that every element of
    /// q is an SRInitialSymptom.
    /// </summary>
    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q
        .Cast<SRInitialSymptom>()
        .Include(it => it.Sr)
        .Include(it => it.InitialDeviceIssue)
        .Include(it => it.Symptom);

    public void Configure(EntityTypeBuilder<SRInitialSymptom> entity)
    {
        this.Configure<SRInitialSymptom>(entity);

        // Pairs with InitialDeviceIssue.Symptoms; deleting the issue deletes its symptom rows, and
        // the SR and Symptom relationships below cascade as well.
        entity.HasOne(p => p.InitialDeviceIssue)
            .WithMany(p => p.Symptoms)
            .HasForeignKey(p => p.InitialDeviceIssueId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Sr)
            .WithMany(p => p.InitialSymptoms)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Symptom)
            .WithMany()
            .HasForeignKey(p => p.SymptomId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid).IsUnique();
        // Enforces the one-row-per-combination rule at the database level, on top of the unique
        // Uuid index.
        entity.HasIndex(p => new { p.SrId, p.InitialDeviceIssueId, p.SymptomId }).IsUnique();
    }
}

/// <summary>
/// A typed, directed link from one SR to another; From pairs with FromLinks and To with ToLinks, so
/// each SR sees its outgoing and incoming links separately.
/// </summary>
public class SRLink :
    EntityLink<SR, SR, SRLinkType>,
    IEntityTypeConfiguration<SRLink>
{
    public void Configure(EntityTypeBuilder<SRLink> entity)
    {
        this.Configure<SRLink>(entity);

        entity.HasOne(p => p.From)
            .WithMany(p => p.FromLinks)
            .HasForeignKey(p => p.FromId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.To)
            .WithMany(p => p.ToLinks)
            .HasForeignKey(p => p.ToId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a link type deletes every link of that type, and deleting either SR deletes the
        // link.
        entity.HasOne(p => p.Type)
            .WithMany()
            .HasForeignKey(p => p.TypeId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

/// <summary>
/// Link types with an optional Order value; mapping beyond the shared configuration comes from the
/// base type.
/// </summary>
public class SRLinkType :
    EntityLinkType,
    Client.IHasOrder,
    IEntityTypeConfiguration<SRLinkType>
{
    /// <summary>
    /// Nullable, so a link type may have no order.
    /// </summary>
    public int? Order { get => order; set => SetProperty(ref order, value); }
    int? order;

    public void Configure(EntityTypeBuilder<SRLinkType> entity)
    {
        this.Configure<SRLinkType>(entity);
    }
}

/// <summary>
/// Logical states of SRState, configured only by the shared Configure&lt;T&gt;.
/// </summary>
public class SRLogicalState :
    LogicalState<SRState>,
    IEntityTypeConfiguration<SRLogicalState>
{
    public void Configure(EntityTypeBuilder<SRLogicalState> entity)
    {
        this.Configure<SRLogicalState>(entity);
    }
}

/// <summary>
/// Transitions between SRState values under SRStateMachine; the Configure body is empty, so this
/// class adds nothing to the model by itself.
/// </summary>
public class SRMachineTransition :
    MachineTransition<SRState, SRStateMachine>,
    IEntityTypeConfiguration<SRMachineTransition>
{
    public void Configure(EntityTypeBuilder<SRMachineTransition> entity)
    {
    }
}

/// <summary>
/// A processor that may belong to a contract, with a flag marking it as a contract template.
/// </summary>
public class SRProcessor :
    AutoProcessor,
    IHasContract,
    IEntityTypeConfiguration<SRProcessor>
{
    public long? ContractId { get; set; }
    public Contract? Contract
    {
        get => contract;
        set => SetProperty(ref contract, value);
    }
    Contract? contract;

    public bool ContractTemplate
    {
        get => contractTemplate;
        set => SetProperty(ref contractTemplate, value);
    }
    bool contractTemplate;

    public void Configure(EntityTypeBuilder<SRProcessor> entity)
    {
        this.Configure<SRProcessor>(entity);

        // Deleting the contract deletes its processors.
        entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);

        // Two processors of the same contract cannot share a Rank, where Rank comes from
        // AutoProcessor.
        entity.HasIndex(p => new { p.ContractId, p.Rank }).IsUnique();
    }
}
