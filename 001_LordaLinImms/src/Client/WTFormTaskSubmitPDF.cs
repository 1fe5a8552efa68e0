/*
 * Fixes the submitted form-data type to WorkFormPDFData_DTO and adds nothing else.
 */
namespace LordaLin.Imms.Client
{
    public class WTFormTaskSubmitPDF : WTFormTaskSubmit<WorkFormPDFData_DTO>
    {
    }
}
