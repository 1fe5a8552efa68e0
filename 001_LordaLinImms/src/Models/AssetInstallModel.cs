/*
 * Holds the editable state of an asset installation form: the chosen asset, the install time and
 * the machine transition, along with display names and per-field error texts, all as ReactiveUI
 * properties that raise change notifications. Callers fill it through SetAsset and SetTransition.
 * They start change tracking with StartChangeMonitoring so that IsModified can report edits.
 * ToAssetInstallation then turns the model into an AssetInstallation transfer object.
 */
using System;
using System.Reactive.Disposables;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models
{
    public sealed partial class AssetInstallModel : BaseAssetModel
    {
        [Reactive]
        private Asset asset;

        [Reactive]
        private DateTime? installTime = DateTime.Now;

        [Reactive]
        private AssetMachineTransition transition;

        [Reactive]
        private string assetName = AppResources.NotSelected;

        [Reactive]
        private string transitionName = AppResources.NotSelected;

        [Reactive]
        private string assetError;

        [Reactive]
        private string installTimeError;

        [Reactive]
        private string transitionError;

        #region Properties

        /// <summary>
        /// A null CustomFieldsModel counts as unchanged, so in that case only the tracked
        /// properties decide.
        /// </summary>
        public bool IsModified => ChangeMonitor.HasChanges || CustomFieldsModel?.HasChanges == true;

        /// <summary>
        /// A null time shows NotSet here but an empty string in InstallTimeString, so the date slot
        /// always has text while the time slot can be blank. The hh:mm tt format is a 12-hour clock
        /// with an AM/PM designator.
        /// </summary>
        public string InstallDateString => InstallTime?.ToString("MM/dd/yy") ?? AppResources.NotSet;

        public string InstallTimeString => InstallTime?.ToString("hh:mm tt") ?? String.Empty;

        #endregion

        #region Methods

        public AssetInstallation ToAssetInstallation()
        {
            // Requires a transition carrying a SyncId. An Asset without a SyncId is still sent,
            // with Id 0 and its Uuid.
            if (Transition.SyncId == null)
                throw new InvalidOperationException("Transition.SyncId");

            return new AssetInstallation
            {
                Asset = new Asset_MDTO
                {
                    Id = Asset.SyncId ?? 0,
                    Uuid = Asset.Uuid
                },
                AssetTransition = new AssetMachineTransition_DTO
                {
                    Id = Transition.SyncId.Value
                },
                Date = InstallTime
            };
        }

        public void StartChangeMonitoring()
        {
            // Tracking is set up between BeginTransaction and EndTransaction, and each property is
            // compared with its own comparer. Each subscription is tied to Disposables, so it ends
            // when they are disposed.
            ChangeMonitor.BeginTransaction(true);
            ChangeMonitor
                .TrackProperty(this, m => m.Asset, EqualityComparers.IdComparer, true)
                .DisposeWith(Disposables);

            ChangeMonitor
                .TrackProperty(this, m => m.InstallTime, EqualityComparers.DateTimeExceptSecondsNullable, true)
                .DisposeWith(Disposables);

            ChangeMonitor
                .TrackProperty(this, m => m.Transition, EqualityComparers.IdComparer, true)
                .DisposeWith(Disposables);

            ChangeMonitor.EndTransaction(true);
        }

        public void SetAsset(Asset asset)
        {
            // Raising the notifications by hand signals a change even when the same instance is
            // passed again, which the generated setter alone would skip as unchanged.
            this.RaisePropertyChanging(nameof(Asset));
            Asset = asset ?? throw new ArgumentNullException(nameof(asset));
            this.RaisePropertyChanged(nameof(Asset));
            // An asset with a null Name shows NotSelected.
            AssetName = Asset.Name ?? AppResources.NotSelected;
        }

        public void SetTransition(AssetMachineTransition transition)
        {
            Transition = transition ?? throw new ArgumentNullException(nameof(transition));
            // The target's name wins over the transition's own: a transition whose Target is named
            // X shows X; without a Target it shows its own Name, and otherwise NotSelected.
            TransitionName = Transition?.Target?.Name ?? Transition?.Name ?? AppResources.NotSelected;
        }

        public void ResetErrorMessages()
        {
            AssetError = null;
            InstallTimeError = null;
            TransitionError = null;
        }

        #endregion
    }
}
