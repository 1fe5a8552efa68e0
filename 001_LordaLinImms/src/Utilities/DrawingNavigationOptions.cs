/*
 * Init-only record of the options passed when navigating to a drawing. It holds the object type or
 * id to focus, the zoom and detail flags, the selected devices, the drawings in the set, and the
 * work package or case that the navigation started from. The DataContract and DataMember
 * attributes let DataContractSerializer persist every property.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;

using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Utilities;

[DataContract]
public sealed record DrawingNavigationOptions
{
    [DataMember] public bool ZoomToPin                     { get; init; }
    [DataMember] public bool ShowDeviceDetails             { get; init; }
    [DataMember] public DrawingObjectType?     ObjectType { get; init; }
    [DataMember] public long?                  Id         { get; init; }
    [DataMember] public long?                  WorkPackageId { get; init; }
    [DataMember] public string?                WorkPackageName { get; init; }
    [DataMember] public bool                   IsP6ActivityId { get; init; }
    [DataMember] public bool                   StartSweep     { get; init; }
    [DataMember] public bool                   CameFromWorkPackageDetails { get; init; }
    /// <summary>
    /// These collections have no initializer, so they are null unless the caller sets them.
    /// </summary>
    [DataMember] public HashSet<long>          SelectedDeviceSyncIds      { get; init; }
    [DataMember] public List<long>             DrawingInSetSyncIds        { get; init; }

    [DataMember] public WorkPackageListViewModel.Parameter? SourceWorkPackageListParameter { get; init; }

    [DataMember] public long?                  SourceCaseId               { get; init; }

    [DataMember] public string?                SourceCaseListParameterJson { get; init; }
}
