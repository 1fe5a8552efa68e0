/*
 * Authorization states of the barcode scanner: authorized, not determined, denied or restricted.
 */
namespace LordaLin.Imms.Utilities
{
    public enum BarcodeScannerAuthorizationState
    {
        Authorized,
        NotDetermined,
        Denied,
        Restricted
    }
}
