using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskReset:TaskReset<PMTask_DTO>{}}
