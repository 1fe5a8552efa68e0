/*
 * Passes each IPermissions call to the static MAUI Permissions API for the given permission type,
 * so callers can depend on the interface. It keeps no state and adds no handling of its own.
 */
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Utilities
{
    internal sealed class PermissionsImplementation : IPermissions
    {
        /// <summary>
        /// Kept with the type whenever trimming keeps the type.
        /// </summary>
        [SQLitePCL.PreserveAttribute(Conditional = true)]
		public PermissionsImplementation()
		{
			
		}

        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            return Permissions.CheckStatusAsync<TPermission>();
        }

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            return Permissions.RequestAsync<TPermission>();
        }

        public bool ShouldShowRationale<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            return Permissions.ShouldShowRationale<TPermission>();
        }
    }
}
