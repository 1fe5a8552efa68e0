using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;

using Duende.IdentityModel;

using FluentValidation.Results;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Models;

using PureAttribute = System.Diagnostics.Contracts.PureAttribute;

/// <summary>
/// Container model for PM task details that includes case-related context.
/// Extends the base container to add location and asset information.
/// </summary>
public sealed class PmTaskDetailsContainerModel
    : BaseTaskDetailsContainerModel<PmTaskDetailsModel>
    , IEquatable<PmTaskDetailsContainerModel> {
    /// <summary>Gets the location ID where the PM task is being performed.</summary>
    public long LocationId { get; init; }

    /// <summary>Gets the asset ID being serviced in the PM task.</summary>
    public long AssetId { get; init; }

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as PmTaskDetailsContainerModel);

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// Compares all base properties plus location and asset IDs.
    /// </summary>
    /// <param name="other">The object to compare with the current object.</param>
    /// <returns>
    /// <see langword="true" /> if the specified object is equal to the current
    /// object; otherwise, <see langword="false" />.
    /// </returns>
    [SuppressMessage("Correctness", "MA0010:Objects being compared with an override implementation should also define ==/!= operators")]
    public bool Equals(PmTaskDetailsContainerModel? other) {
        // A null argument is never equal; the typed overload also serves Equals(object) when the
        // cast yields null.
        if (other is null) return false;
        // Same instance short-circuits before comparing related cases element by element.
        if (ReferenceEquals(this, other)) return true;
        // Model is compared by reference, so two containers wrapping equal but distinct models are
        // not equal.
        return ReferenceEquals(Model, other.Model)
            && RelatedCases.SequenceEqual(other.RelatedCases)
            && CanCreateCase == other.CanCreateCase
            && ShowRelatedCases == other.ShowRelatedCases
            && LocationId == other.LocationId
            && AssetId == other.AssetId;
    }

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(
        Model,
        RelatedCases.Count,
        CanCreateCase,
        ShowRelatedCases,
        LocationId,
        AssetId
    );

    /// <inheritdoc />
    [Pure]
    public static bool operator ==(PmTaskDetailsContainerModel? left, PmTaskDetailsContainerModel? right)
        => left is not null
            ? left.Equals(right)
            : right is null;

    /// <inheritdoc />
    [Pure]
    public static bool operator !=(PmTaskDetailsContainerModel? left, PmTaskDetailsContainerModel? right)
        => !(left == right);

    /// <summary>Gets a shared empty instance of <see cref="PmTaskDetailsContainerModel" />.</summary>
    public static readonly PmTaskDetailsContainerModel Empty = new() {
        Model = null,
        RelatedCases = [],
    };
}
