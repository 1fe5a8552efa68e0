/*
 * Read-only asset list row built from an AssetListModelData record, with display text filled in
 * for missing values.
 */
using System;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models
{
    public sealed class AssetListModel : IAssetModel, IEntityListModel
    {
        /// <summary>
        /// Internal, so only this assembly builds rows; a null data record throws
        /// ArgumentNullException.
        /// </summary>
        internal AssetListModel (AssetListModelData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            Id = data.Id;
            SyncId = data.SyncId;
            Uuid = data.Uuid;
            // Null, empty or whitespace-only names, type names and state names become
            // NotAvailable, so a Name of "  " is shown as NotAvailable.
            Name = String.IsNullOrWhiteSpace(data.Name) ? AppResources.NotAvailable : data.Name;
            AssetClass = data.AssetClass;
            TypeName = String.IsNullOrWhiteSpace(data.TypeName) ? AppResources.NotAvailable : data.TypeName;
            StateName = String.IsNullOrWhiteSpace(data.StateName) ? AppResources.NotAvailable : data.StateName;
            StateId = data.StateId;
            StateArgbColor = data.StateColor;
            TypeId = data.TypeId;
            ModelId = data.ModelId;
            LocationId = data.LocationId;
            // Only a null location path becomes empty; unlike the names above, whitespace is kept
            // as is.
            LocationName = data.LocationFullPathName ?? String.Empty;
        }

        #region Properties

        public long Id { get; }

        public long? SyncId { get; }

        public string Uuid { get; }

        public string Name { get; }

        /// <summary>
        /// No type entity is held by list rows; TypeId and TypeName carry the type instead.
        /// </summary>
        public AssetType Type => null;

        public AssetClass? AssetClass { get; }

        public string TypeName { get; }

        public string StateName { get; }

        public long? StateId { get; }

        public int StateArgbColor { get; }

        public long? TypeId { get; }

        public long? ModelId { get; }

        public long? LocationId { get; }

        public string LocationName { get; }

        #endregion
    }
}
