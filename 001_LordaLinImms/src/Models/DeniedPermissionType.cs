/*
 * Location permissions that can be denied; numbering starts at one, so a zero value matches
 * neither member.
 */
namespace LordaLin.Imms.Models
{
    public enum DeniedPermissionType
    {
        LocationAlways = 1,
        LocationWhenInUse,
    }
}
