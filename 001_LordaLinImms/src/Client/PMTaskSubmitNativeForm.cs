using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskSubmitNativeForm:PMTaskSubmitForm<WorkFormNativeData_MDTO>{}}
