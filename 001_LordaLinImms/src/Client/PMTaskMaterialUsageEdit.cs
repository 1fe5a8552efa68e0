using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskMaterialUsageEdit:MaterialUsageEdit{}}
