/*
 * Defines three location models, each for a different role. The first is a details holder that
 * turns type, address and coordinates into display text. The second is a list row that works out
 * its depth from a slash-separated materialized path and adds a drawing count to its name. The
 * third is an editable update model, filled from an existing Location or left empty to create one.
 * StartChangeMonitoring must run before IsModified reports tracked edits. ValidateModelAsync runs
 * a validator against a DbContext and stores the resulting messages in ErrorMessages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models
{
    public sealed class LocationDetailsModel : BaseShouldReloadModel
    {
        public long Id { get; set; }
        public long? SyncId { get; set; }
        public string? Uuid { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public LocationType? Type { get; set; }
        public Location? Parent { get; set; }
        public Address? Address { get; set; }
        public Geolocation? Geolocation { get; set; }

        public ISet<Contract> Contracts { get; set; } = null!;

        /// <summary>
        /// Falls back to the resource text when no type is set, so this never yields null.
        /// </summary>
        public string LocationTypeName => Type?.Name ?? AppResources.NotAvailable;

        public string? AddressText => Address?.PlaceAddress;

        /// <summary>
        /// Formats only a geolocation marked valid that has both coordinates; latitude 1.5 and
        /// longitude 2 gives "(1.5, 2)", and any other case shows the not-available text.
        /// </summary>
        public string GeolocationText => Geolocation is { IsValid: true, Latitude: { } lat, Longitude: { } lng }
        ? $"({lat}, {lng})"
        : AppResources.NSlashA;
    }

    public class LocationListModel
    {
        private readonly string name;

        public long Id { get; }
        public int Level { get; }
        public string MaterializedPath { get; }

        public bool CanEdit { get; set; }

        public ISet<long> Drawings { get; set; } = ImmutableHashSet<long>.Empty;
        /// <summary>
        /// Adds the count only when drawings exist: name "Hall" with three drawing ids gives "Hall
        /// (3)", and with none gives just "Hall".
        /// </summary>
        public string FullName => name + (Drawings.Count > 0 ? $" ({Drawings.Count})" : "");

        public LocationListModel(DrawingListLocationModel location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            Id = location.Id;
            name = location.Name;
            // Level is the slash count minus one, never below zero: a path with three slashes
            // gives 2, while a path with one slash or none gives 0.
            Level = Math.Max(0, location.MaterializedPath.Count(it => it == '/') - 1);
            MaterializedPath = location.MaterializedPath;
        }
    }

    public sealed partial class LocationUpdateModel : UpdateModel, IHasEntityCustomFieldsModel
    {
        /// <summary>
        /// Stops StartChangeMonitoring from registering trackers twice, and decides whether
        /// custom-field changes count toward IsModified.
        /// </summary>
        private bool isChangeMonitoring = false;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, custom-field changes count only while
        /// monitoring is on, but changes seen by ChangeMonitor always count.
        /// </summary>
        public bool IsModified => ChangeMonitor.HasChanges || isChangeMonitoring && CustomFieldsModel?.HasChanges == true;
        public bool IsCreate => LocationId is null;

        public long? LocationId { get; set; }

        public long? LocationSyncId { get; set; }

        [Reactive]
        [property: SafeHtml]
        private string? description;

        public EntityCustomFieldsModel CustomFieldsModel { get; set; } = null!;

        public EntityDetailsModel EntityDetails { get; }

        [Reactive]
        private IEnumerable<string> errorMessages = [];

        public LocationUpdateModel(Location? location = null)
        {
            if (location is null)
            {
                EntityDetails = new EntityDetailsModel(null, string.Empty, CustomFieldEntityType.Location, null);
            }
            else
            {
                LocationId = location.Id;
                LocationSyncId = location.SyncId;
                Description = location.Description;
                EntityDetails = new EntityDetailsModel(location.Id, location.Name ?? string.Empty, CustomFieldEntityType.Location, location.SyncId);
            }
        }

        public void StartChangeMonitoring()
        {
            if (isChangeMonitoring)
                return;

            ChangeMonitor.BeginTransaction();
            // Each tracker is tied to Disposables, so disposing the model removes the trackers
            // together with the reset registered below.
            ChangeMonitor.TrackProperty(this, m => m.Description, EqualityComparers.StringNullEqualsEmpty).DisposeWith(Disposables);
            ChangeMonitor.TrackCollection(Files, null, true).DisposeWith(Disposables);
            ChangeMonitor.EndTransaction();

            // Set only after both trackers exist, so an early return on a second call never skips
            // registration.
            isChangeMonitoring = true;

            // Auto dispose change monitor upon Disposables disposal.
            Disposable.Create(() =>
            {
                // Resetting and clearing the flag lets a later StartChangeMonitoring call register
                // fresh trackers.
                ChangeMonitor.Reset();
                isChangeMonitoring = false;
            }).DisposeWith(Disposables);
        }

        public string GetFormTitle => IsCreate ? AppResources.CreateLocation : AppResources.EditLocation;

        public async Task<IEnumerable<string>> ValidateModelAsync(DbContext dc, CancellationToken ct = default)
        {
            if (dc is null)
                throw new ArgumentNullException(nameof(dc));

            var validationResult = await new LocationUpdateModelValidator(dc).ValidateAsync(this, ct);
            // SetErrors pushes the result onto this model. ErrorMessages is then emptied on
            // success or replaced with the failures, so messages from an earlier run do not
            // remain.
            validationResult.SetErrors(this);
            ErrorMessages = validationResult.IsValid ? [] : validationResult.GetValidationErrors();
            return ErrorMessages;
        }
    }
}
