/*
 * Value snapshot of a user's two mobile production work flags. The user constructor reads both
 * flags through permission extension methods, and the parameterless one leaves both false. Equals,
 * GetHashCode and both operators compare only these two flags, so snapshots of users with matching
 * rights are equal.
 */
using System;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;

namespace LordaLin.Imms.Models
{
    public sealed class MobileProductionPermissionModel
    {
        public bool AllWork { get; init; }
        public bool AssignedWork { get; init; }

        public MobileProductionPermissionModel() { }

        public MobileProductionPermissionModel(User user)
        {
            ArgumentNullException.ThrowIfNull(user);

            AllWork = user.MobileProductionAllWork();
            AssignedWork = user.MobileProductionAssignedWork();
        }

        public bool Equals(MobileProductionPermissionModel other)
        {
            return AllWork == other.AllWork && AssignedWork == other.AssignedWork;
        }

        public override bool Equals(object? obj)
        {
            return ReferenceEquals(this, obj) || obj is MobileProductionPermissionModel other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AllWork, AssignedWork);
        }

        /// <summary>
        /// Static object.Equals checks references and nulls before calling the override, so
        /// comparing with null returns a result instead of throwing.
        /// </summary>
        public static bool operator ==(MobileProductionPermissionModel left, MobileProductionPermissionModel right) => Equals(left, right);

        public static bool operator !=(MobileProductionPermissionModel left, MobileProductionPermissionModel right) => !Equals(left, right);
    }
}
