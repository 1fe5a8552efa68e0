/*
 * Value snapshot of a user's three mobile sustainment flags: all work, assigned work and all
 * system elements. The user constructor reads each flag through a permission extension method, and
 * the parameterless one leaves all three false. Equality and hashing use exactly these three
 * flags, so a change in any one makes two snapshots unequal.
 */
using System;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;

namespace LordaLin.Imms.Models
{
    public sealed class MobileSustainmentPermissionModel
    {
        public bool AllWork { get; init; }
        public bool AssignedWork { get; init; }
        public bool AllSystemElements { get; init; }

        public MobileSustainmentPermissionModel() { }

        public MobileSustainmentPermissionModel(User user)
        {
            ArgumentNullException.ThrowIfNull(user);

            AllWork = user.MobileSustainmentAllWork();
            AssignedWork = user.MobileSustainmentAssignedWork();
            AllSystemElements = user.MobileSustainmentHasAllSystemElements();
        }

        public bool Equals(MobileSustainmentPermissionModel other)
        {
            return AllWork == other.AllWork && AssignedWork == other.AssignedWork && AllSystemElements == other.AllSystemElements;
        }

        public override bool Equals(object? obj)
        {
            return ReferenceEquals(this, obj) || obj is MobileSustainmentPermissionModel other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AllWork, AssignedWork, AllSystemElements);
        }

        /// <summary>
        /// Static object.Equals handles references and nulls on either side before calling the
        /// override, so comparing with null does not throw.
        /// </summary>
        public static bool operator ==(MobileSustainmentPermissionModel left, MobileSustainmentPermissionModel right) => Equals(left, right);

        public static bool operator !=(MobileSustainmentPermissionModel left, MobileSustainmentPermissionModel right) => !Equals(left, right);
    }
}
