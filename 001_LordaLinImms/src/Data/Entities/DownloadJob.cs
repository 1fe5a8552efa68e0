/*
 * Defines a persisted download job record and the EF Core mapping that stores two of its
 * collection properties as JSON text columns. Each value property reads and writes a private field
 * through SetProperty. Configure applies the shared base configuration, stores Type and
 * RecoveryType by enum name, and attaches a converter and comparer pair to ZipIdDigests and
 * WorkFormDataConfigElements. The converters turn those collections into JSON on save and back on
 * load, and the comparers let change tracking notice edits made inside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Utilities;
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.Data.Entities;

public class DownloadJob : DataEntity, IEntityTypeConfiguration<DownloadJob>
{
    private DownloadType _Type;
    private DownloadStatus _Status;
    private RecoveryType? _RecoveryType;
    private DateTime _Created;
    private DateTime _Updated;
    private int _Attempts;
    private long _EntityId;
    private long? _FileId;
    private byte[] _Digest;
    private long _FileSize;
    private string _ErrorMessage;
    private string _WhatsNewAppVersion;
    private string _WhatsNewMediaId;
    private string _WhatsNewMediaUrl;
    /// <summary>
    /// Persisted as one JSON string: for example the map {5: [1, 2]} is stored as {"5":"AQI="},
    /// with the long key written as text and the bytes as Base64.
    /// </summary>
    private IDictionary<long, byte[]> _ZipIdDigests;
    /// <summary>
    /// Persisted as a JSON array in a single column rather than as a related table; loading always
    /// yields a List.
    /// </summary>
    private ICollection<WorkFormDataDownloadConfiguration> _WorkFormDataConfigElements;

    public DownloadType Type { get => _Type; set => SetProperty(ref _Type, value); }
    public DownloadStatus Status { get => _Status; set => SetProperty(ref _Status, value); }
    public RecoveryType? RecoveryType { get => _RecoveryType; set => SetProperty(ref _RecoveryType, value); }

    public DateTime Created { get => _Created; set => SetProperty(ref _Created, value); }
    public DateTime Updated { get => _Updated; set => SetProperty(ref _Updated, value); }

    public int Attempts { get => _Attempts; set => SetProperty(ref _Attempts, value); }

    public long EntityId { get => _EntityId; set => SetProperty(ref _EntityId, value); }
    public long? FileId { get => _FileId; set => SetProperty(ref _FileId, value); }
    public byte[] Digest { get => _Digest; set => SetProperty(ref _Digest, value); }
    public long FileSize { get => _FileSize; set => SetProperty(ref _FileSize, value); }
    public string ErrorMessage { get => _ErrorMessage; set => SetProperty(ref _ErrorMessage, value); }

    public string WhatsNewAppVersion { get => _WhatsNewAppVersion; set => SetProperty(ref _WhatsNewAppVersion, value); }
    public string WhatsNewMediaId { get => _WhatsNewMediaId; set => SetProperty(ref _WhatsNewMediaId, value); }
    public string WhatsNewMediaUrl { get => _WhatsNewMediaUrl; set => SetProperty(ref _WhatsNewMediaUrl, value); }
    public IDictionary<long, byte[]> ZipIdDigests { get => _ZipIdDigests; set => SetProperty(ref _ZipIdDigests, value); }
    public ICollection<WorkFormDataDownloadConfiguration> WorkFormDataConfigElements { get => _WorkFormDataConfigElements; set => SetProperty(ref _WorkFormDataConfigElements, value); }

    public void Configure(EntityTypeBuilder<DownloadJob> entity)
    {
        Configure<DownloadJob>(entity);
        // The column holds the member name rather than its number, so renaming a DownloadType
        // member breaks reading rows saved under the old name.
        entity.Property(p => p.Type).HasConversion<string>();
        entity.Property(p => p.RecoveryType).HasConversion<string>();
        // Both parts are needed: without the comparer EF Core would compare the dictionary by
        // reference and miss entries added or changed in place.
        entity.Property(p => p.ZipIdDigests).HasConversion<ZipIdDigestsValueConverter, ZipIdDigestsValueComparer>();
        entity.Property(p => p.WorkFormDataConfigElements).HasConversion<WorkFormDataConfigElementsValueConverter, WorkFormDataConfigElementsValueComparer>();
    }
}

public class ZipIdDigestsValueConverter : ValueConverter<IDictionary<long, byte[]>, string>
{
    /// <summary>
    /// A null dictionary maps to a null column and back; serializer options are the library
    /// defaults, and no mapping hints are passed.
    /// </summary>
    public ZipIdDigestsValueConverter() : base(
        v => v == null ? null : JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
        v => v == null ? null : JsonSerializer.Deserialize<Dictionary<long, byte[]>>(v, (JsonSerializerOptions)null),
        null
    )
    { }
}
public class ZipIdDigestsValueComparer : ValueComparer<IDictionary<long, byte[]>>
{
    /// <summary>
    /// Values are equal when both are null, when they are the same instance, or when they have the
    /// same count and every pair of the first is found in the second under default pair equality.
    /// The hash comes from the JSON text, and the snapshot is an immutable copy of the entries, so
    /// later edits to the tracked dictionary show up as a difference.
    /// </summary>
    public ZipIdDigestsValueComparer() : base(
        (c1, c2) => c1 == null && c2 == null || c1 != null && c2 != null && (c1.Equals(c2) || (c1.Count == c2.Count && !c1.Except(c2).Any())),
        c => c != null ? JsonSerializer.Serialize(c, (JsonSerializerOptions)null).GetHashCode() : 0,
        c => c != null ? c.ToImmutableDictionary() : null
    )
    { }
}

public class WorkFormDataConfigElementsValueConverter : ValueConverter<ICollection<WorkFormDataDownloadConfiguration>, string>
{
    /// <summary>
    /// Loads as a List, keeping the order of the JSON array.
    /// </summary>
    public WorkFormDataConfigElementsValueConverter() : base(
        v => v == null ? null : JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
        v => v == null ? null : JsonSerializer.Deserialize<List<WorkFormDataDownloadConfiguration>>(v, (JsonSerializerOptions)null),
        null
    )
    { }
}
public class WorkFormDataConfigElementsValueComparer : ValueComparer<ICollection<WorkFormDataDownloadConfiguration>>
{
    /// <summary>
    /// Applies the same equality rule as the dictionary comparer, using each element's own Equals;
    /// the snapshot is an immutable list copy.
    /// </summary>
    public WorkFormDataConfigElementsValueComparer() : base(
        (c1, c2) => c1 == null && c2 == null || c1 != null && c2 != null && (c1.Equals(c2) || (c1.Count == c2.Count && !c1.Except(c2).Any())),
        c => c != null ? JsonSerializer.Serialize(c, (JsonSerializerOptions)null).GetHashCode() : 0,
        c => c != null ? c.ToImmutableList() : null
    )
    { }
}
