using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskSubmitPDFForm:PMTaskSubmitForm<WorkFormPDFData_DTO>{}}
