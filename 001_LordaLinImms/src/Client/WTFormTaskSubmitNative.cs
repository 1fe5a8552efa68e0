/*
 * Fixes the submitted form-data type to WorkFormNativeData_MDTO and adds nothing else.
 */
namespace LordaLin.Imms.Client
{
    public class WTFormTaskSubmitNative : WTFormTaskSubmit<WorkFormNativeData_MDTO>
    {
    }
}
