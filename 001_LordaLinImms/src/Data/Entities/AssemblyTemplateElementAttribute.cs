using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
///     A atomic element of a <see cref="AssemblyTemplate" />.
/// </summary>
/// <remarks>All kinds of EAV-associated attributes for assembly template elements.</remarks>
public class AssemblyTemplateElementAttributeDatetime : EavDatetime,
    IEntityTypeConfiguration<AssemblyTemplateElementAttributeDatetime> {
    /// <summary>
    /// Each typed attribute class keeps its own element reference so that each value table gets its
    /// own nullable foreign key to the element.
    /// </summary>
    private AssemblyTemplateElement? _element;

    /// <inheritdoc cref="Element" />
    /// <remarks>When not null, this field exists only for the <see cref="Element" />.</remarks>
    public long? ElementId { get; set; }

    /// <summary>
    ///     <para>Generically,</para>
    ///     In the EAV pattern, <see cref="AssemblyTemplateElementAttribute" /> is analogous to
    ///     <see
    ///         cref="EavAttribute" />
    ///     , and <see cref="AssemblyTemplateElement" /> is analogous to <see cref="AssetModel" />.
    ///     <para>And specifically,</para>
    ///     In the EAV pattern, the element is an instance of the template element, and the attributes are the properties of the element.
    /// </summary>
    /// <seealso cref="ElementId" />
    public AssemblyTemplateElement? Element {
        get => _element;
        // SetProperty is used instead of a plain assignment so that change notification from the
        // base class fires when the navigation is replaced.
        set => SetProperty(ref _element, value);
    }

    /// <inheritdoc />
    public void Configure(
        EntityTypeBuilder<AssemblyTemplateElementAttributeDatetime> entity) {
        // The shared base configuration runs first; the mappings below add to it, so calling it
        // later could override them.
        this.Configure<AssemblyTemplateElementAttributeDatetime>(entity);

        // Deleting an element deletes its datetime values with it, because a value row has no
        // meaning without its owner.
        entity.HasOne(p => p.Element)
            .WithMany(p => p.TimeFields)
            .HasForeignKey(p => p.ElementId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid)
            .IsUnique();

        // AttributeId comes first so that a search for one attribute's values can use this index,
        // with or without a value range.
        entity.HasIndex(p => new { p.AttributeId, p.Value }); // Search entities by field value(s).
    }
}

/// <inheritdoc cref="EavDouble" />
public class AssemblyTemplateElementAttributeDouble : EavDouble,
    IEntityTypeConfiguration<AssemblyTemplateElementAttributeDouble> {
    private AssemblyTemplateElement? _element;

    /// <inheritdoc cref="Element" />
    /// <remarks>When not null, this field exists only for the <see cref="Element" />.</remarks>
    public long? ElementId { get; set; }

    /// <inheritdoc cref="AssemblyTemplateElementAttributeDatetime.Element" />
    public AssemblyTemplateElement? Element {
        get => _element;
        set => SetProperty(ref _element, value);
    }

    /// <inheritdoc />
    public void Configure(
        EntityTypeBuilder<AssemblyTemplateElementAttributeDouble> entity) {
        // The base mapping must run before the element relation and indexes are added.
        this.Configure<AssemblyTemplateElementAttributeDouble>(entity);

        // Cascade keeps the double values from outliving their element.
        entity.HasOne(p => p.Element)
            .WithMany(p => p.DoubleFields)
            .HasForeignKey(p => p.ElementId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid)
            .IsUnique();

        // A value search such as attribute 7 with a value between 1.5 and 3.0 seeks on AttributeId
        // and then scans the Value range.
        entity.HasIndex(p => new { p.AttributeId, p.Value }); // Search entities by field value(s).
    }
}

/// <inheritdoc cref="EavFile" />
public class AssemblyTemplateElementAttributeFile : EavFile,
    IEntityTypeConfiguration<AssemblyTemplateElementAttributeFile> {
    private AssemblyTemplateElement? _element;

    /// <inheritdoc cref="Element" />
    /// <remarks>When not null, this field exists only for the <see cref="Element" />.</remarks>
    public long? ElementId { get; set; }

    /// <inheritdoc cref="AssemblyTemplateElementAttributeDatetime.Element" />
    public AssemblyTemplateElement? Element {
        get => _element;
        set => SetProperty(ref _element, value);
    }

    /// <inheritdoc />
    public void Configure(
        EntityTypeBuilder<AssemblyTemplateElementAttributeFile> entity) {
        // The file attribute gets only the base mapping and the element relation, with no Uuid
        // index or value index.
        this.Configure<AssemblyTemplateElementAttributeFile>(entity);

        // File values are removed together with their element.
        entity.HasOne(p => p.Element)
            .WithMany(p => p.FileFields)
            .HasForeignKey(p => p.ElementId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

/// <inheritdoc cref="EavLong" />
public class AssemblyTemplateElementAttributeLong : EavLong, IEntityTypeConfiguration<AssemblyTemplateElementAttributeLong> {
    private AssemblyTemplateElement? _element;

    /// <inheritdoc cref="Element" />
    /// <remarks>When not null, this field exists only for the <see cref="Element" />.</remarks>
    public long? ElementId { get; set; }

    /// <inheritdoc cref="AssemblyTemplateElementAttributeDatetime.Element" />
    public AssemblyTemplateElement? Element {
        get => _element;
        set => SetProperty(ref _element, value);
    }

    /// <inheritdoc />
    public void Configure(
        EntityTypeBuilder<AssemblyTemplateElementAttributeLong> entity) {
        // The base mapping runs first, then the element relation and indexes.
        this.Configure<AssemblyTemplateElementAttributeLong>(entity);

        entity.HasOne(p => p.Element)
            .WithMany(p => p.LongFields)
            .HasForeignKey(p => p.ElementId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid)
            .IsUnique();

        // This composite index serves searches by attribute and long value; ordering by Value
        // within one attribute can also use it.
        entity.HasIndex(p => new { p.AttributeId, p.Value }); // Search entities by field value(s).
    }
}

/// <inheritdoc cref="EavString" />
public class AssemblyTemplateElementAttributeString : EavString,
    IEntityTypeConfiguration<AssemblyTemplateElementAttributeString> {
    private AssemblyTemplateElement? _element;

    /// <inheritdoc cref="Element" />
    /// <remarks>When not null, this field exists only for the <see cref="Element" />.</remarks>
    public long? ElementId { get; set; }

    /// <inheritdoc cref="AssemblyTemplateElementAttributeDatetime.Element" />
    public AssemblyTemplateElement? Element {
        get => _element;
        set => SetProperty(ref _element, value);
    }

    /// <inheritdoc />
    public void Configure(
        EntityTypeBuilder<AssemblyTemplateElementAttributeString> entity) {
        // String values get a unique Uuid index but no value index, so searching by string value
        // is not backed by an index here.
        this.Configure<AssemblyTemplateElementAttributeString>(entity);

        entity.HasOne(p => p.Element)
            .WithMany(p => p.StringFields)
            .HasForeignKey(p => p.ElementId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid)
            .IsUnique();
    }
}
